/*
 * Checks the formula rows of a Single question over a six-row sheet: how each row counts its
 * range, how pasting fills rows, and how a row becomes a percent of a table row. ShareOfTableRow
 * builds the shared setup. It adds a question on Q1 with base range 1 to 3, writes two table rows
 * into the workbook, and opens the percent-of-row dialog for the second formula row against table
 * row 2, leaving Apply to each test. Saved formulas come back through a skeleton, either from a
 * saved container or built by hand, and the tests check which numerator a restored row points at.
 */
using System.Collections.Generic;
using System.Linq;
using Teldetix;
using Teldetix.Contracts.Questions;
using Teldetix.Host;
using Teldetix.Ntable.MainWizard;
using Xunit;

namespace MainWizard.Tests
{
    public class FormulasTests
    {
        // Q1 answered by five of six respondents: 1, 2, 2, 3, 5; Q2 by all six.
        private const string Raw = "Q1,Q2\n1,1\n2,1\n2,2\n3,2\n,2\n5,3\n";

        /// <summary>
        /// Adds a question, takes it as the current one and makes it Single on Q1 with base range 1
        /// to 3. Of Raw's Q1 answers, 1, 2, 2 and 3 lie in that range, so the base holds four rows.
        /// </summary>
        private static Question SingleQuestion(QuestionsContainer container)
        {
            container.Add();
            var question = container.CurrentQuestion;
            question.Type = QuestionTypesEnum.Single;
            var query = (Query_Regular)question.QueryForBase;
            query.Column.Value = "Q1";
            query.Range.Value = "1 to 3";
            return question;
        }

        /// <summary>
        /// Rows "Top 2" (2 to 3) and "Share", the latter set by the percent-of-row dialog against
        /// table row 2, which holds the given cell.
        /// </summary>
        private static Formulas ShareOfTableRow(HostEngine engine, QuestionsContainer container, string tableCell)
        {
            var formulas = SingleQuestion(container).Formulas;
            formulas.Items[0].Label.Value = "Top 2";
            formulas.Items[0].Range.Value = "2 to 3";
            formulas.Items[1].Label.Value = "Share";
            // The second table row carries the tested cell as its third value. Selecting row 2
            // before CopyRowNumberFromExcel makes the dialog take that cell as its denominator.
            engine.Workbook.AddTableRows(new TableRow(true, "Q9", "Other"), new TableRow(false, "1", "Total", tableCell));

            formulas.ShowPartInPercent(formulas.Items[1]);
            // Index 0 picks the "Top 2" row as the numerator.
            formulas.PartInPercent.CurrentNumeratorIndex = 0;
            engine.Workbook.SelectedTableRow = 2;
            formulas.PartInPercent.CopyRowNumberFromExcel();
            return formulas;
        }

        [Fact]
        public void FormulaRowsCountAndAPercentOfRowIsAppliedSavedAndRestored()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            var formulas = ShareOfTableRow(engine, container, "125");
            var dialog = formulas.PartInPercent;
            // Top 2 counts the Q1 answers 2, 2 and 3, so Abs is 3, and Value is 3 of the 4 base
            // rows, which is 75.
            Assert.Equal(3, formulas.Items[0].Abs);
            Assert.Equal(75, formulas.Items[0].Value);
            Assert.True(dialog.Visible);
            Assert.Equal(new[] { "Top 2: 2 to 3" }, dialog.NumeratorPreviewPossibleValues);
            Assert.Equal(new[] { "Q1" }, dialog.PossibleColumns);
            Assert.Equal("1 to 3", dialog.BasisRange);
            Assert.Equal(75, dialog.NumeratorValue);
            // The result is the numerator over the table cell: 75 / 125 × 100 = 60.
            Assert.Equal(60, dialog.Result.Value, 6);
            dialog.Apply();

            var share = formulas.Items[1];
            Assert.False(dialog.Visible);
            Assert.Same(formulas.Items[0], share.PartInPercent_Numerator);
            Assert.Equal("Top 2: 2 to 3", share.Range.Value);
            // The row's named range maps to the table row it was copied from.
            Assert.Equal(2, engine.Workbook.Names[share.PartInPercent_NamedRange]);
            // After Apply the row keeps no count of its own, only the computed percent.
            Assert.Null(share.Abs);
            Assert.Equal(60, share.Value.Value, 6);

            container.Save();
            // A fresh container over the same engine reads back what Save stored.
            var restored = new QuestionsContainer(engine).Questions.Single();
            restored.IsCurrent = true;
            formulas = restored.Formulas;
            // Three items: the two filled rows plus the trailing empty row.
            Assert.Equal(3, formulas.Items.Count);
            Assert.Equal(3, formulas.Items[0].Abs);
            Assert.Same(formulas.Items[0], formulas.Items[1].PartInPercent_Numerator);
            Assert.Equal(60, formulas.Items[1].Value.Value, 6);

            formulas.ShowPartInPercent(formulas.Items[1]);
            Assert.Equal(0, formulas.PartInPercent.CurrentNumeratorIndex);
            // Reopening the dialog for the restored row brings back its numerator index and table
            // row number.
            Assert.Equal(2, formulas.PartInPercent.ExcelRowNumber);
            Assert.Equal(60, formulas.PartInPercent.Result.Value, 6);
        }

        [Theory]
        [InlineData("2 to 3", TabulationType.Regular, 3.0, 75.0, false)]
        [InlineData("2 to 3", TabulationType.Sectors, 3.0, 60.0, false)]
        [InlineData("2 to x", TabulationType.Regular, null, null, true)]
        [InlineData(" ", TabulationType.Regular, null, null, false)]
        public void RowCountsItsRangeAsItsTabulationTypeSays(string range, TabulationType type, double? abs, double? value, bool incorrect)
        {
            var engine = Data.Engine(Raw);
            var row = SingleQuestion(new QuestionsContainer(engine)).Formulas.Items[0];

            row.Range.Value = range;
            row.TabulationType = type;

            Assert.Equal(abs, row.Abs);
            Assert.Equal(value, row.Value);
            Assert.Equal(incorrect, row.Range.IsIncorrect);
        }

        [Fact]
        public void PasteWithoutASelectedRowFillsFromTheTrailingRowAndCountsTheRows()
        {
            var engine = Data.Engine(Raw);
            var formulas = SingleQuestion(new QuestionsContainer(engine)).Formulas;

            // Row index -1 means no row is selected, so the pasted rows fill in from the trailing
            // empty row and a new empty row stays at the end.
            formulas.Paste(new List<string[]> { new[] { "Low", "1 to 2" }, new[] { "High", "3 to 5" } }, -1, 0);

            Assert.Equal(new[] { "Low", "High", null }, formulas.Items.Select(i => i.Label.Value));
            // Low counts 1, 2 and 2, High counts 3 and 5, and the empty row has no count.
            Assert.Equal(new double?[] { 3, 2, null }, formulas.Items.Select(i => i.Abs));
            // Pasting leaves the pasted range with AutoFill off.
            Assert.False(formulas.Items[1].Range.AutoFill);
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("none", false)]
        public void TableRowWithoutAUsableNumberGivesNoResult(string tableCell, bool valueIsCorrect)
        {
            var engine = Data.Engine(Raw);
            var dialog = ShareOfTableRow(engine, new QuestionsContainer(engine), tableCell).PartInPercent;

            Assert.Equal(valueIsCorrect, dialog.ExcelValueIsCorrect);
            Assert.Equal(75, dialog.NumeratorValue);
            Assert.Null(dialog.Result);
        }

        [Fact]
        public void TypingAnotherRangeMakesAPercentOfRowRowOrdinary()
        {
            var engine = Data.Engine(Raw);
            var formulas = ShareOfTableRow(engine, new QuestionsContainer(engine), "125");
            formulas.PartInPercent.Apply();
            var share = formulas.Items[1];

            // Typing a new range drops the percent link. The row then counts Q1 = 1, one of the
            // four base rows, which is 25, and the saved numerator index is cleared.
            share.Range.Value = "1 to 1";

            Assert.False(share.IsPartInPercent);
            Assert.Null(share.PartInPercent_NamedRange);
            Assert.Equal(1, share.Abs);
            Assert.Equal(25, share.Value);
            Assert.Null(formulas.Skeleton.Entries[1].PartInPercent_NumeratorIndex);
        }

        [Fact]
        public void SeveralColumnsShowOnePercentEachAndTheirSum()
        {
            var engine = Data.Engine(Raw);
            var dialog = ShareOfTableRow(engine, new QuestionsContainer(engine), "125").PartInPercent;

            // With column Q2, all six answers fall in 1 to 3 and four of them in 2 to 3. Its
            // numerator is 4/6 × 100 ≈ 66.67, which is 53.33% of 125, and adding Q1's 60% gives
            // the sum of 113.33%.
            dialog.PossibleColumns = new[] { "Q1", "Q2" };
            dialog.Column = "Q2";

            Assert.Equal($"60% + 53% = {113.33}%", dialog.ValuesForBattery);
            Assert.Equal(200.0 / 3, dialog.NumeratorValue.Value, 6);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(null)]
        [InlineData(1)]
        [InlineData(7)]
        public void SavedNumeratorIsFoundByIndexOrElseByName(int? savedIndex)
        {
            var skeleton = new FormulasSkeleton();
            skeleton.Entries.Add(new FormulasSkeleton.Entry { Text = new FieldSkeleton { Text = "Top 2" }, Range = new FieldSkeleton { Text = "2 to 3" } });
            skeleton.Entries.Add(new FormulasSkeleton.Entry
            {
                Text = new FieldSkeleton { Text = "Share" },
                Range = new FieldSkeleton { Text = "Top 2: 2 to 3" },
                PartInPercent_NumeratorIndex = savedIndex,
                PartInPercent_NumeratorName = "Top 2"
            });
            // The blank third entry is not kept in the rebuilt skeleton, which holds two entries.
            skeleton.Entries.Add(new FormulasSkeleton.Entry());

            var formulas = new Formulas(Data.Engine(Raw), skeleton);

            Assert.Same(formulas.Items[0], formulas.Items[1].PartInPercent_Numerator);
            Assert.Equal(0, formulas.Skeleton.Entries[1].PartInPercent_NumeratorIndex);
            Assert.Equal(2, formulas.Skeleton.Entries.Count);
        }

        [Fact]
        public void OverviewIsOfferedForABatteryOnlyAndDroppedWithIt()
        {
            // A Battery row offers four show states. Switching the question to Single cuts them to
            // two and turns SubQuestionAndOverview into SubQuestion.
            var question = new Question(Data.Engine(Raw)) { Type = QuestionTypesEnum.Battery };
            var row = question.Formulas.Items[0];
            row.ShowState = FormulaShowState.SubQuestionAndOverview;
            Assert.Equal(4, row.PossibleShowStates.Length);

            question.Type = QuestionTypesEnum.Single;

            Assert.Equal(FormulaShowState.SubQuestion, row.ShowState);
            Assert.Equal(2, row.PossibleShowStates.Length);
        }
    }
}
