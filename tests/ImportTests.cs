/*
 * Checks that importing the selected codebook rows creates typed questions with values, ranges and
 * marked source cells, and that re-import swaps only the current question. Raw, Codebook, Row and
 * Numbers come from ContainerTests through the static import. Data builds engines over them with
 * every source row selected, while the first test reads the example's data files instead.
 */
using System.Linq;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.Errors;
using Teldetix.Ntable.MainWizard;
using Xunit;
using static MainWizard.Tests.ContainerTests;

namespace MainWizard.Tests
{
    public class ImportTests
    {
        [Fact]
        public void ImportOfTheExampleCodebookGivesItsFourTypedQuestions()
        {
            var engine = Data.Example();
            var container = new QuestionsContainer(engine);

            container.Import();

            Assert.Equal(new[] { "Q1", "Q2", "Q3", "Q4" }, container.Questions.Select(q => q.QuestionNumber.Value));
            Assert.Equal(new[] { QuestionTypesEnum.Single, QuestionTypesEnum.Battery, QuestionTypesEnum.Multiple, QuestionTypesEnum.OpenEnded },
                container.Questions.Select(q => q.Type));
        }

        [Fact]
        public void ImportGivesValuesAndRangesAndMarksTheSourceRowsAndColumns()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);

            container.Import();

            var questions = container.Questions;
            Assert.Equal(new[] { "Male", "Female", null }, questions[0].Values.Items.Select(i => i.Label.Value));
            Assert.Equal("2 to 2", questions[0].Values.Items[1].Range.Value);
            Assert.Equal("1 to 2", ((Query_Regular)questions[0].QueryForBase).Range.Value);
            Assert.Equal(new[] { "T1", "T2" }, ((Query_Battery)questions[1].QueryForBase).Items.Select(i => i.Column.Value));
            Assert.Equal("1 to 99", ((Query_Open)questions[2].QueryForBase).Range.Value);
            // Import marks the source rows it read and the raw columns its questions use.
            Assert.Equal(Enumerable.Range(1, 11), engine.Workbook.MarkedSourceRows.OrderBy(r => r));
            Assert.Equal(new[] { "O1", "Sex", "T1", "T2" }, engine.Workbook.MarkedRawColumns.Keys.OrderBy(k => k));
            // Import leaves no question current.
            Assert.Null(container.CurrentQuestion);
        }

        [Fact]
        public void ImportWithoutASourceFormatThrows()
        {
            var engine = Data.Engine(Raw, Codebook());
            // The engine's source format must be set, and None is rejected.
            engine.Settings.SourceFormat = OriginFormat.None;

            Assert.Throws<SourceTypeIsNotSelectedException>(() => new QuestionsContainer(engine).Import());
        }

        [Fact]
        public void AMultipleQuestionWithABlankRangeGetsItsRangeFromTheValueCodes()
        {
            // The VARIABLES rows leave the range blank, so the basis range is taken from the
            // VALUES codes 0 and 1, giving "0 to 1".
            var engine = Data.Engine(Raw, Row("QUESTION", "Q5", "Media", "Multiple"), Row("VARIABLES", "T1", "TV", ""),
                Row("", "T2", "Radio", ""), Row("VALUES", "0", "No", ""), Row("", "1", "Yes", ""));
            var container = new QuestionsContainer(engine);

            container.Import();

            var query = Assert.IsType<Query_Multiple>(container.Questions.Single().QueryForBase);
            Assert.Equal("0 to 1", query.BasisRange.Value);
        }

        [Fact]
        public void ImportingANumberThatExistsFlagsBothQuestions()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            // A question added by hand as Q2 comes first and the imported questions follow it. The
            // hand-made Q2 and the imported Q2 at index 2 therefore both carry the duplicate flag.
            container.Add();
            container.CurrentQuestion.QuestionNumber.Value = "Q2";

            container.Import();

            Assert.Equal(new[] { true, false, true, false }, container.Questions.Select(q => q.QuestionNumber.IsIncorrect));
        }

        [Fact]
        public void ReImportReplacesTheCurrentQuestionInItsPlace()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            container.Import();
            container.Questions[1].IsCurrent = true;
            // The replacement sheet holds only a Single question, Q9. Renaming the first question
            // to Q2 makes it clash with the current Q2 until ReImport replaces that question.
            engine.Workbook.SetSourceSheet(new[] { Row("QUESTION", "Q9", "Gender", "Single"), Row("VARIABLES", "Sex", "Sex", "[1 to 2]") });
            engine.Workbook.SelectAllSourceRows();
            container.Questions[0].QuestionNumber.Value = "Q2";

            container.ReImport();

            // The current Q2 is replaced by Q9 at index 1. This also clears the duplicate flags,
            // and the new question stays current.
            Assert.Equal(new[] { "Q2", "Q9", "Q3" }, Numbers(container));
            Assert.All(container.Questions, q => Assert.False(q.QuestionNumber.IsIncorrect));
            Assert.Equal(QuestionTypesEnum.Single, container.Questions[1].Type);
            Assert.Same(container.Questions[1], container.CurrentQuestion);
        }

        [Fact]
        public void ReImportOfASelectionWithoutAQuestionKeepsTheCurrentOne()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            container.Import();
            var current = container.Questions[1];
            current.IsCurrent = true;
            // The selection holds no question start, so ReImport leaves the current question
            // object and its number in place.
            engine.Workbook.SelectSourceRows(2, 4);

            container.ReImport();

            Assert.Same(current, container.Questions[1]);
            Assert.Equal("Q2", current.QuestionNumber.Value);
        }
    }
}
