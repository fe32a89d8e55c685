/*
 * Tests the value grid of a question: per-row codes, labels and ranges, their counts and percents
 * against small comma-separated answer sets, and how pastes, inserts and deletions reshape the
 * rows. Each test builds data with Data.Engine, gets a Values from a single-type question on Q1,
 * an open-ended question over A and B, or a bare Values, then edits rows. Counts are not read at
 * once; Data.WaitFor polls until the expected totals appear, and only then do the asserts run.
 */
using System.Collections.Generic;
using System.Linq;
using Teldetix;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.MainWizard;
using Xunit;

namespace MainWizard.Tests
{
    public class ValuesTests
    {
        // Q1: code 1 twice, 2 once, 3 three times.
        private const string Raw = "Q1\n1\n1\n2\n3\n3\n3\n";

        // Respondents answer in A and B: (1,2), (1,-), (3,-), (2,99), (4,-).
        private const string OpenRaw = "A,B\n1,2\n1,\n3,\n2,99\n4,\n";

        /// <summary>
        /// Adds a question, makes it the single-type question the tests edit, and points its
        /// regular query at column Q1, so its rows count Raw's six answers.
        /// </summary>
        private static Question SingleQuestion(QuestionsContainer container)
        {
            container.Add();
            var question = container.CurrentQuestion;
            question.QuestionType.Value = "Single/Quantity";
            ((Query_Regular)question.QueryForBase).Column.Value = "Q1";
            return question;
        }

        private static Values OpenValues()
        {
            // Open-ended over A and B: a respondent is counted under a code when either column
            // holds it, so code 1 counts rows (1,2) and (1,-), giving 2.
            var question = new Question(Data.Engine(OpenRaw)) { Type = QuestionTypesEnum.OpenEnded };
            ((Query_Open)question.QueryForBase).SelectedColumns = new[] { "A", "B" };
            return question.Values;
        }

        [Fact]
        public void TypedCodesGiveRangesCountsPercentsAndTheTotalCheck()
        {
            var question = SingleQuestion(new QuestionsContainer(Data.Engine(Raw)));
            var values = question.Values;

            values.Items[0].Code.Value = "1";
            values.Items[1].Code.Value = "2";
            values.Items[2].Code.Value = "3";
            // Codes 1, 2 and 3 give 2 + 1 + 3 = 6 of the 6 answers, so the total reaches 100%.
            Data.WaitFor(() => values.Abs == 6 && values.Percent == 100);

            Assert.Equal(4, values.Items.Count);
            // A typed code becomes the range "c to c"; the fourth, empty row stays blank with no
            // count.
            Assert.Equal(new[] { "1 to 1", "2 to 2", "3 to 3", null }, values.Items.Select(i => i.Range.Value));
            Assert.Equal(new double?[] { 2, 1, 3, null }, values.Items.Select(i => i.Abs));
            // Percents are shares of 6 and are rounded: 2/6 shows as 33, 1/6 as 17 and 3/6 as 50.
            Assert.Equal(new[] { "33", "17", "50", null }, values.Items.Select(i => i.ValueFormatted));
            Assert.Equal(DataStatus.StatusTypes.Success, values.TotalDataStatus.Status);

            // Dropping code 2 leaves 5 of 6 counted, 500/6 ≈ 83.33%, so the total check turns to
            // Error.
            values.Items.RemoveAt(1);
            Data.WaitFor(() => values.Abs == 5 && values.Percent != 100);

            Assert.Equal(500.0 / 6, values.Percent.Value, 6);
            Assert.Equal(DataStatus.StatusTypes.Error, values.TotalDataStatus.Status);
        }

        [Theory]
        [InlineData("3", "18-24", null, "3 to 3")]
        [InlineData("a", "18-24", null, "18 to 24")]
        [InlineData(null, "18 \u2013 24", null, "18 to 24")]
        [InlineData(null, "1 to 5", null, "1 to 5")]
        [InlineData(null, "1 000 - 2 000", null, "1000 to 2000")]
        [InlineData(null, "Age 18 and over", null, "18 to 18")]
        [InlineData("a", "None", null, null)]
        [InlineData("3", "18-24", "5 to 7", "5 to 7")]
        public void RangeIsDerivedFromTheCodeThenTheLabelUnlessTyped(string code, string label, string typedRange, string range)
        {
            var item = new ValueItem(Data.Engine(Raw));

            // The typed range is set before the code and label and still wins, as the last case
            // shows.
            item.Range.Value = typedRange;
            item.Code.Value = code;
            item.Label.Value = label;

            Assert.Equal(range, item.Range.Value);
        }

        [Fact]
        public void RestoredRowFollowsAnEditOfItsCode()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            var question = SingleQuestion(container);
            question.Values.Items[0].Code.Value = "1";
            question.Values.Items[0].Label.Value = "Yes";
            // Saving writes the question into the engine, so a second container on the same engine
            // reads it back.
            container.Save();

            var restored = new QuestionsContainer(engine).Questions.Single();
            restored.IsCurrent = true;
            var row = restored.Values.Items[0];
            // The restored row re-derives its range and count from the edited code: code 3 matches
            // 3 answers.
            row.Code.Value = "3";
            Data.WaitFor(() => row.Abs == 3);

            Assert.Equal("3 to 3", row.Range.Value);
            Assert.Equal(3, row.Abs);
        }

        [Fact]
        public void MultiColumnPasteRewritesWholeRowsKeepsPastedRangesAndGrowsTheGrid()
        {
            var values = SingleQuestion(new QuestionsContainer(Data.Engine(Raw))).Values;
            values.Items[2].Label.Value = "Old";

            // Row 0's pasted range "1 to 2" counts codes 1 and 2 (3), which overlaps row 1 (1).
            // With row 2 (3) and row 3 (0), the total is 7 of 6, over 100%. Row 2's old label is
            // cleared, and a fifth, empty row is added.
            values.Paste(new List<string[]>
            {
                new[] { "1", "One", "1 to 2" },
                new[] { "2", "Two" },
                new[] { "3" },
                new[] { "4", "Four", "" }
            }, 0, 0);
            Data.WaitFor(() => values.Abs == 7 && values.Percent > 100);

            Assert.Equal(5, values.Items.Count);
            Assert.Equal(new[] { "One", "Two", null, "Four", null }, values.Items.Select(i => i.Label.Value));
            Assert.Equal(new[] { "1 to 2", "2 to 2", "3 to 3", "4 to 4", null }, values.Items.Select(i => i.Range.Value));
            // Only row 2, pasted as a single cell, keeps an auto-filled range.
            Assert.Equal(new[] { false, false, true, false }, values.Items.Take(4).Select(i => i.Range.AutoFill));
            Assert.Equal(new double?[] { 3, 1, 3, 0, null }, values.Items.Select(i => i.Abs));
            Assert.Equal(DataStatus.StatusTypes.Error, values.TotalDataStatus.Status);
        }

        [Theory]
        [InlineData(0, "5", null, "5 to 5")]
        [InlineData(1, null, "5", "5 to 5")]
        [InlineData(2, null, null, "5")]
        [InlineData(3, "5", null, "5 to 5")]
        public void SingleCellPasteWritesTheColumnItLandsIn(int column, string code, string label, string range)
        {
            var values = new Values(Data.Engine(Raw));

            // Columns 0 and 3 both land in the code and column 1 in the label; either gives "5 to
            // 5". A value pasted into the range column (2) is kept as the raw "5".
            values.Paste(new List<string[]> { new[] { "5" } }, 1, column);

            Assert.Equal(code, values.Items[1].Code.Value);
            Assert.Equal(label, values.Items[1].Label.Value);
            Assert.Equal(range, values.Items[1].Range.Value);
        }

        [Fact]
        public void InsertedRowIsCountedAndADeletedRowTakesItsErrorAway()
        {
            var values = SingleQuestion(new QuestionsContainer(Data.Engine(Raw))).Values;
            values.Items[0].Code.Value = "1";
            values.Items[1].Label.Value = "Bad";
            values.Items[1].Range.Value = "one";
            Data.WaitFor(() => values.Items[1].Range.IsIncorrect);
            Assert.Equal(DataStatus.StatusTypes.Error, values.MainDataStatus.Status);

            // Inserting at the top shifts the bad row to index 2, where it is removed. The new
            // code 2 counts 1, and with code 1's 2 the total is 3.
            values.InsertNew(0);
            values.Items[0].Code.Value = "2";
            values.Items.RemoveAt(2);
            Data.WaitFor(() => values.Items[0].Abs == 1 && values.Abs == 3);

            Assert.Equal(new[] { "2", "1", null }, values.Items.Select(i => i.Code.Value));
            Assert.Equal(1, values.Items[0].Abs);
            Assert.NotEqual(DataStatus.StatusTypes.Error, values.MainDataStatus.Status);
        }

        [Fact]
        public void OpenParentsTakeTheirChildrensRangesAndFailThePlausibilityCheck()
        {
            var values = OpenValues();

            values.Paste(new List<string[]>
            {
                new[] { "*", "Positive" },
                new[] { "1", "Good" },
                new[] { "**", "Very positive", "4 to 4" },
                new[] { "2", "Great" },
                new[] { "99", "Don't know" },
                new[] { "*", "Negative", "3 to 4" },
                new[] { "3", "Bad" }
            }, 0, 0);
            Data.WaitFor(() => values.Items[5].AbsDataStatus.Status == DataStatus.StatusTypes.Error);

            // One star gives gray level 1 and two stars give level 2. Plain codes stay at 0.
            Assert.Equal(new[] { 1, 0, 2, 0, 0, 1, 0 }, values.Items.Take(7).Select(i => i.GrayLevel));
            // Row 0 has no typed range, so it joins the ranges of Good and Great. It leaves out
            // the nested parent's typed "4 to 4".
            Assert.Equal("1 to 1; 2 to 2", values.Items[0].Range.Value);
            Assert.Equal(new[] { "4 to 4", "3 to 4" }, new[] { values.Items[2].Range.Value, values.Items[5].Range.Value });
            // Positive covers codes 1 or 2: rows (1,2), (1,-) and (2,99) give 3. Negative's "3 to
            // 4" matches (3,-) and (4,-) for 2.
            Assert.Equal(new double?[] { 3, 2, 1, 2, 1, 2, 1 }, values.Items.Take(7).Select(i => i.Abs));
            // Great's count of 2 exceeds its parent Very positive's 1, and Negative is also
            // flagged.
            Assert.Equal(new[] { 3, 5 }, Enumerable.Range(0, 7).Where(i => values.Items[i].AbsDataStatus.Status == DataStatus.StatusTypes.Error));

            // Pasting into a parent's range column replaces the joined range it had derived.
            values.Paste(new List<string[]> { new[] { "1 to 4" } }, 0, 2);
            Assert.Equal("1 to 4", values.Items[0].Range.Value);
        }

        [Fact]
        public void IndentsForOpenFollowTheParentsAndSkipCodesNeverOvercoded()
        {
            var values = OpenValues();
            values.Paste(new List<string[]>
            {
                new[] { "*", "Positive", "1 to 2" },
                new[] { "1", "Good" },
                new[] { "**", "Very positive" },
                new[] { "2", "Great" },
                new[] { "99", "Don't know" },
                new[] { "5", "Other" }
            }, 0, 0);

            values.SetIndentsForOpen();
            // Calling it twice yields the same labels, so indenting is not compounded: two spaces
            // per level under a parent.
            values.SetIndentsForOpen();

            Assert.Equal(new[] { "Positive", "  Good", "  Very positive", "    Great", "Don't know", "Other", null },
                values.Items.Select(i => i.Label.Value));
            Data.WaitFor(() => values.Items[2].Abs == 2);
            // Very positive takes codes 2 and 5 but not 99. Respondents with 2 or 5 are (1,2) and
            // (2,99), giving 2.
            Assert.Equal("2 to 2; 5 to 5", values.Items[2].Range.Value);
            Assert.Equal(2, values.Items[2].Abs);
        }
    }
}
