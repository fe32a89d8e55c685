/*
 * Checks how each query type counts the rows of a small raw sheet. Single and Battery count one
 * range, OpenEnded counts any of several columns, and Multiple counts item columns against a basis
 * range read from the Valid? column. Each test sets fields on a query, either directly or through
 * a Question's type, and reads the Abs values, percents, tooltips and data statuses those fields
 * produce. Errors are compared with the message that engine.Tabulation.CheckRange throws for the
 * same range.
 */
using System;
using System.Globalization;
using System.Linq;
using Teldetix;
using Teldetix.Contracts.Questions;
using Teldetix.Host;
using Teldetix.Ntable.Errors;
using Teldetix.Ntable.MainWizard;
using Xunit;

namespace MainWizard.Tests
{
    public class QueryTests
    {
        // A: 1,2,5,3,4 (spread 1 to 5); B: 1,1,2,-,2; C: -,3,-,9.87654,-
        private const string Raw = "A,B,C\n1,1,\n2,1,3\n5,2,\n3,,9.87654\n4,2,\n";

        // M1 holds 1 in three rows and M2 in two; five rows answer either column.
        private const string MultipleRaw = "Valid?,M1,M2\n1,1,0\n1,0,1\n1,1,1\n1,0,0\n1,1,\n1,,\n";

        /// <summary>
        /// QueryForBase is read after the type is set and cast to T, so T must match the query that
        /// the type produces.
        /// </summary>
        private static T QueryOf<T>(Question question, QuestionTypesEnum type) where T : Query_Base
        {
            question.Type = type;
            return (T)question.QueryForBase;
        }

        private static string RangeError(HostEngine engine, string range)
        {
            // Only ranges that CheckRange rejects may be passed, since Message is read from the
            // exception it throws.
            return Record.Exception(() => engine.Tabulation.CheckRange(range)).Message;
        }

        private static Query_Multiple Multiple(Question question, params string[] columns)
        {
            // Builds a multiple-choice query that counts value 1 over basis 0 to 1, with one item
            // per given column, in the given order.
            var query = QueryOf<Query_Multiple>(question, QuestionTypesEnum.Multiple);
            query.ValueToCount.Value = "1";
            query.BasisRange.Value = "0 to 1";
            query.Items[0].Column.Value = columns[0];
            for (var i = 1; i < columns.Length; i++)
            {
                query.AddItem(i).Column.Value = columns[i];
            }
            return query;
        }

        [Fact]
        public void SingleQuestionCountsItsColumnInTheRangeAndARestrictionNarrowsIt()
        {
            var query = QueryOf<Query_Regular>(new Question(Data.Engine(Raw)), QuestionTypesEnum.Single);

            query.Column.Value = "A";
            query.Range.Value = "1 to 3";
            // A's values 1, 2 and 3 lie in 1 to 3, which makes three rows. Restricting to B = 1
            // keeps rows one and two, whose A values are 1 and 2.
            Assert.Equal(3, query.Abs);

            query.Restriction.Query.Value = "B(1)";
            Assert.Equal(2, query.Abs);
        }

        [Fact]
        public void InvalidRangeShowsTheTabulationMessageUntilItIsCorrected()
        {
            var engine = Data.Engine(Raw);
            var query = new Query_Regular(engine);
            query.Column.Value = "A";

            query.Range.Value = "x";
            Assert.Null(query.Abs);
            Assert.Equal(DataStatus.StatusTypes.Error, query.Range.DataStatus.Status);
            // An unparsable range clears Abs and shows the same message CheckRange gives; a valid
            // range then clears the error.
            Assert.Equal(RangeError(engine, "x"), query.Range.DataStatus.Message);

            query.Range.Value = "1 to 3";
            Assert.False(query.Range.IsIncorrect);
            Assert.Equal(3, query.Abs);
        }

        [Theory]
        [InlineData("Nope", null)]
        [InlineData("A", "Nope(1)")]
        public void UnknownColumnOrBadRestrictionStopsTheCount(string column, string restriction)
        {
            var query = new Query_Regular(Data.Engine(Raw));
            query.Column.Value = "A";
            query.Range.Value = "1 to 3";

            query.Column.Value = column;
            query.Restriction.Query.Value = restriction;

            Assert.False(query.CanCalculate);
            Assert.Null(query.Abs);
            Assert.Equal(DataStatus.StatusTypes.Error, query.MainDataStatus.Status);
        }

        [Theory]
        [InlineData("1 to 2", true)]
        [InlineData("", true)]
        [InlineData("x", false)]
        public void RangeToolTipShowsTheColumnSpreadUnlessTheRangeIsWrong(string range, bool showsSpread)
        {
            var engine = Data.Engine(Raw);
            var query = new Query_Regular(engine);
            query.Column.Value = "C";
            query.Range.Value = "1";

            query.Range.Value = range;

            var expected = showsSpread
                ? "Max. spread of data in this column: " + string.Format(CultureInfo.CurrentCulture, "{0} to {1}", 3, 9.8765)
                : RangeError(engine, range);
            Assert.Equal(expected, query.RangeToolTip);
        }

        [Fact]
        public void OpenQuestionCountsRespondentsOfAnySelectedColumn()
        {
            var query = QueryOf<Query_Open>(new Question(Data.Engine(Raw)), QuestionTypesEnum.OpenEnded);
            // With no columns selected, SelectedColumns carries an error.
            Assert.Equal(DataStatus.StatusTypes.Error, query.SelectedColumnsDataStatus.Status);

            query.Range.Value = "2 to 10";
            query.SelectedColumns = new[] { "B", "C" };
            // In 2 to 10, B or C answers rows 2 to 5 (C 3, B 2, C 9.87654, B 2), which makes four
            // rows. B alone gives rows three and five.
            Assert.Equal(4, query.Abs);

            query.SelectedColumns = new[] { "B" };
            Assert.Equal(2, query.Abs);
        }

        [Fact]
        public void OpenQuestionClearsTheRangeErrorOfAFailedCalculationOnSuccess()
        {
            var query = new Query_Open(Data.Engine(Raw));

            query.SelectedColumns = new[] { "Nope" };
            // An unknown column shows its failure on the Range field. A later successful count
            // clears it, and all four answered rows of B count.
            Assert.True(query.Range.IsIncorrect);
            Assert.Null(query.Abs);

            query.SelectedColumns = new[] { "B" };
            Assert.False(query.Range.IsIncorrect);
            Assert.Equal(4, query.Abs);
        }

        [Fact]
        public void OpenQuestionRestoredFromItsSkeletonKeepsColumnsRangeAndRestriction()
        {
            var engine = Data.Engine(Raw);
            var question = new Question(engine);
            var query = QueryOf<Query_Open>(question, QuestionTypesEnum.OpenEnded);
            query.SelectedColumns = new[] { "B", "C" };
            query.Range.Value = "2 to 10";
            query.Restriction.Query.Value = "A(1 to 4)";

            // A question built from another's skeleton recovers the open query. The restriction
            // A(1 to 4) drops row three, where A = 5, leaving 3 of the 4 rows.
            var restored = (Query_Open)new Question(engine, question.Skeleton).QueryForBase;

            Assert.Equal(new[] { "B", "C" }, restored.SelectedColumns);
            Assert.Equal("2 to 10", restored.Range.Value);
            Assert.Equal("A(1 to 4)", restored.Restriction.Query.Value);
            Assert.Equal(3, restored.Abs);
        }

        [Fact]
        public void MatrixCountsTheCurrentItemAsItemsAreAddedAndRemoved()
        {
            var query = QueryOf<Query_Battery>(new Question(Data.Engine(Raw)), QuestionTypesEnum.Battery);
            query.Items[0].Column.Value = "A";
            query.Range.Value = "1 to 3";
            // A in 1 to 3 counts 3. After AddItem the count follows the new item B, whose four
            // answers all lie in 1 to 3. Removing the current second item brings the count back to
            // A's 3.
            Assert.Equal(3, query.Abs);

            query.AddItem(1);
            query.Items[1].Column.Value = "B";
            Assert.Equal(4, query.Abs);

            query.Items[0].SetCurrent();
            Assert.Equal(3, query.Abs);

            query.Items[1].SetCurrent();
            query.Items[1].Remove();
            Assert.Single(query.Items);
            Assert.Equal(3, query.Abs);
        }

        [Fact]
        public void MatrixRangeToolTipShowsTheCurrentItemsSpread()
        {
            var query = new Query_Battery(Data.Engine(Raw));
            query.Items[0].Column.Value = "A";
            query.AddItem(1);
            query.Items[1].Column.Value = "B";

            // The tooltip follows the current item: B's spread of 1 to 2 after adding, and A's 1
            // to 5 once the first item is current.
            Assert.Equal("Max. spread of data for this question: 1 to 2", query.RangeToolTip);

            query.Items[0].SetCurrent();
            Assert.Equal("Max. spread of data for this question: 1 to 5", query.RangeToolTip);
        }

        [Fact]
        public void MultipleChoiceCountsItemsBasisAndPercents()
        {
            var query = Multiple(new Question(Data.Engine(MultipleRaw)), "M1", "M2");

            // M1 holds 1 in rows 1, 3 and 5, and M2 holds 1 in rows 2 and 3. Rows 1 to 5 answer
            // within 0 to 1 and row 6 is blank, so the basis is 5 and the percents are 3/5 = 60
            // and 2/5 = 40.
            Assert.Equal(new double?[] { 3, 2 }, query.Items.Select(i => i.Abs));
            Assert.Equal(5, query.BaseAbs);
            Assert.Equal(new double?[] { 60, 40 }, query.Items.Select(i => i.Percent));
        }

        [Fact]
        public void MultipleChoiceCopiesItemsFromTheSelectedSourceRowsAndCountsThem()
        {
            // Two selected source rows. The first names column M1 with the label First; the second
            // has an empty first cell and M2(1) in its third cell.
            var engine = Data.Engine(MultipleRaw, new[] { "M1", "First", "" }, new[] { "", "Second", "M2(1)" });
            var query = Multiple(new Question(engine), "M2");

            query.CopyExcelSelection();

            // The copy replaces the single M2 item with one item per source row, in sheet order.
            Assert.Equal(new[] { "M1", "M2" }, query.Items.Select(i => i.Column.Value));
            Assert.Equal(new[] { "First", "Second" }, query.Items.Select(i => i.Label.Value));
            Assert.Equal(new double?[] { 3, 2 }, query.Items.Select(i => i.Abs));
            Assert.Equal(new double?[] { 60, 40 }, query.Items.Select(i => i.Percent));
        }

        [Theory]
        [InlineData(0, null)]
        [InlineData(HostEngine.MaxSelectedRows + 1, typeof(TooMuchRowsAreSelectedException))]
        public void MultipleChoiceKeepsItsItemsWhenTheSelectionGivesNoRows(int selectedRows, Type error)
        {
            var engine = Data.Engine(MultipleRaw);
            if (selectedRows > 0)
            {
                engine.Workbook.SelectSourceRows(1, selectedRows);
            }
            var query = Multiple(new Question(engine), "M1");

            Assert.Equal(error, Record.Exception(() => query.CopyExcelSelection())?.GetType());

            Assert.Equal("M1", Assert.Single(query.Items).Column.Value);
            query.ValueToCount.Value = "0";
            Assert.Equal(2, query.Items[0].Abs);
        }

        [Fact]
        public void MultipleChoiceWithoutValidColumnShowsItOnTheBasisRange()
        {
            var query = Multiple(new Question(Data.Engine("M1,M2\n1,0\n0,1\n")), "M1");

            // Without a Valid? column the basis has no count and its status shows why. Items still
            // count (M1 holds 1 once) but have no percent.
            Assert.Equal("There is no Valid? column in Rawdata worksheet.", query.BasisRange.DataStatus.Message);
            Assert.Null(query.BaseAbs);
            Assert.Equal(1, query.Items[0].Abs);
            Assert.Null(query.Items[0].Percent);
        }

        [Fact]
        public void InvalidBasisRangeDropsTheFoundBaseCells()
        {
            var engine = Data.Engine(MultipleRaw);
            var query = Multiple(new Question(engine), "M1", "M2");
            Assert.NotEmpty(query.LocationsOfAllBaseCells);

            query.BasisRange.Value = "x";

            // A bad basis range shows the CheckRange message, drops the base count and empties the
            // list of base cell locations.
            Assert.Equal(RangeError(engine, "x"), query.BasisRange.DataStatus.Message);
            Assert.Null(query.BaseAbs);
            Assert.Empty(query.LocationsOfAllBaseCells);
        }

        [Fact]
        public void CreatingTheValidColumnCountsTheBasisOfTheCurrentQuestion()
        {
            // The rows are 1,0 / 0,1 / 1,blank / blank,blank. Before CreateValidColumn there is no
            // base; afterwards the current question's basis is recounted, and rows 1 to 3 answer
            // within 0 to 1, giving 3.
            var engine = Data.Engine("M1,M2\n1,0\n0,1\n1,\n,\n");
            var query = Multiple(new Question(engine) { IsCurrent = true }, "M1", "M2");
            query.BasisRange.TurnOnAutoFill();
            Assert.Null(query.BaseAbs);

            engine.CreateValidColumn();

            Assert.False(query.BasisRange.IsIncorrect);
            Assert.Null(query.BasisRange.DataStatus.Message);
            Assert.Equal(3, query.BaseAbs);
        }
    }
}
