/*
 * Exercises the question container over a host engine built from in-memory raw data and, in some
 * tests, a codebook sheet. Each test builds an engine with Data.Engine and drives a
 * QuestionsContainer through import, hand edits, selection and table commands. It then checks the
 * questions, the workbook's table rows or the saved question text. Saving is checked in two ways:
 * by deserializing the engine's saved text into a QuestionContainerSkeleton, or by building a
 * second container on the same engine, which comes up holding the saved questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teldetix;
using Teldetix.Contracts.Questions;
using Teldetix.Host;
using Teldetix.Ntable.MainWizard;
using Teldetix.Utils;
using Xunit;

namespace MainWizard.Tests
{
    public class ContainerTests
    {
        /// <summary>
        /// Four respondents. Sex is 1, 2, 1, 2; T1 is 1, 1, 0, 0; T2 is 0, 1, 1, 0; O1 is 5, blank,
        /// 7, blank. So every respondent has a Sex value from 1 to 2, and only respondents 1 and 3
        /// answer O1.
        /// </summary>
        internal const string Raw = "Sex,T1,T2,O1\n1,1,0,5\n2,1,1,\n1,0,1,7\n2,0,0,\n";

        /// <summary>
        /// A codebook sheet row. Columns A and B stay blank, so the marker (QUESTION, VARIABLES,
        /// VALUES, or blank for a continuation row) lands in column C. Reference, text and type or
        /// range follow in columns D to F.
        /// </summary>
        internal static string[] Row(string content, string reference, string text, string typeOrRange)
        {
            return new[] { "", "", content, reference, text, typeOrRange };
        }

        /// <summary>
        /// Three questions: Q1 is a Single over Sex with values 1 and 2; Q2 is a Matrix over T1 and
        /// T2 sharing values 0 and 1; Q3 is an Open question over O1 with no values. Bracketed
        /// ranges sit on the VARIABLES rows and plain ones on the VALUES rows.
        /// </summary>
        internal static string[][] Codebook()
        {
            return new[]
            {
                Row("QUESTION", "Q1", "Sex?", "Single"),
                Row("VARIABLES", "Sex", "Sex", "[1 to 2]"),
                Row("VALUES", "1", "Male", "1 to 1"),
                Row("", "2", "Female", "2 to 2"),
                Row("QUESTION", "Q2", "Media rating", "Matrix"),
                Row("VARIABLES", "T1", "TV", "[0 to 1]"),
                Row("", "T2", "Radio", ""),
                Row("VALUES", "0", "No", "0 to 0"),
                Row("", "1", "Yes", "1 to 1"),
                Row("QUESTION", "Q3", "Likes?", "Open"),
                Row("VARIABLES", "O1", "First", "[1 to 99]")
            };
        }

        internal static string[] Numbers(QuestionsContainer container)
        {
            return container.Questions.Select(q => q.QuestionNumber.Value).ToArray();
        }

        /// <summary>
        /// Deserializes the engine's saved text as a QuestionContainerSkeleton, so a test checks
        /// what was written rather than a container's own state.
        /// </summary>
        private static List<QuestionSkeleton> Saved(HostEngine engine)
        {
            return UtilSerialization.DeserializeDataContract<QuestionContainerSkeleton>(engine.GetSavedQuestions()).Questions;
        }

        /// <summary>
        /// Builds a Single question over the Sex column with the given number and an explicitly
        /// given range text (TextIsAutoFilled false).
        /// </summary>
        private static Question Single(HostEngine engine, string number, string range)
        {
            var skeleton = new QuestionSkeleton
            {
                Query = new QuerySkeleton { Type = QuestionTypesEnum.Single, Range_Regular = new FieldSkeleton { Text = range, TextIsAutoFilled = false } }
            };
            skeleton.QuestionNumber.Text = number;
            skeleton.Query.Entries.Add(new QuerySkeleton.Entry { Column = { Text = "Sex" } });
            return new Question(engine, skeleton);
        }

        /// <summary>
        /// Adds one question per number. Each Add makes the new question current, which is how the
        /// loop body reaches it. A null number leaves the question unnumbered.
        /// </summary>
        private static QuestionsContainer Numbered(HostEngine engine, params string[] numbers)
        {
            var container = new QuestionsContainer(engine);
            foreach (var number in numbers)
            {
                container.Add();
                container.CurrentQuestion.QuestionNumber.Value = number;
            }
            return container;
        }

        /// <summary>
        /// The tests compare this value with respondent counts: 4 for Raw, whose four respondents
        /// all have Sex 1 or 2 and so fall in the range 1 to 2.
        /// </summary>
        private static double? Abs(Question question)
        {
            return ((Query_Regular)question.QueryForBase).Abs;
        }

        /// <summary>
        /// The test waits until Q1's value percentages are non-null before approving it, so
        /// approval acts on computed results. After restore, "Matrix" comes back as Battery and
        /// "Open" as OpenEnded. Q1's values are 1 and 2 plus a trailing item with no code.
        /// </summary>
        [Fact]
        public void ANewContainerRestoresTheSavedQuestionsWithTypesValuesAndStatuses()
        {
            var engine = Data.Engine(Raw, Codebook());
            var first = new QuestionsContainer(engine);
            first.Import();
            Data.WaitFor(() => first.Questions[0].Values.Percent != null);
            first.Questions[0].Approve();
            first.Save();

            // A second container on the same engine holds questions rebuilt from the saved text,
            // not the first container's objects.
            var restored = new QuestionsContainer(engine).Questions;

            Assert.Equal(new[] { QuestionTypesEnum.Single, QuestionTypesEnum.Battery, QuestionTypesEnum.OpenEnded }, restored.Select(q => q.Type));
            Assert.Equal(new[] { "1", "2", null }, restored[0].Values.Items.Select(i => i.Code.Value));
            Assert.Equal("2 to 2", restored[0].Values.Items[1].Range.Value);
            Assert.Equal(Saved(engine).Select(s => s.MainDataStatus), restored.Select(q => q.MainDataStatus.Status));
            Assert.True(restored[0].MainDataStatus.Status < DataStatus.StatusTypes.Warning);
        }

        /// <summary>
        /// The codebook type "Quantity" stays Quantity both right after import and after a restore
        /// into a fresh container.
        /// </summary>
        [Fact]
        public void AnImportedQuantityQuestionStaysQuantityWhenSavedAndRestored()
        {
            var engine = Data.Engine(Raw, Row("QUESTION", "Q4", "Visits", "Quantity"), Row("VARIABLES", "O1", "Visits", "[0 to 9]"));
            var container = new QuestionsContainer(engine);

            container.Import();
            container.Save();

            Assert.Equal(QuestionTypesEnum.Quantity, container.Questions.Single().Type);
            Assert.Equal(QuestionTypesEnum.Quantity, new QuestionsContainer(engine).Questions.Single().Type);
        }

        /// <summary>
        /// This truncated XML cannot be deserialized. The container then starts empty instead of
        /// throwing.
        /// </summary>
        [Fact]
        public void CorruptSavedQuestionsAreSkipped()
        {
            var engine = Data.Engine(Raw);
            engine.Workbook.SavedQuestions = "<QuestionContainerSkeleton><Questions>";

            Assert.Empty(new QuestionsContainer(engine).Questions);
        }

        /// <summary>
        /// The type text "Single/Quantity" is stored as QuestionTypesEnum.Single. The column typed
        /// into the regular query becomes the first query entry of the saved skeleton.
        /// </summary>
        [Fact]
        public void AQuestionMadeByHandIsSaved()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);

            container.Add();
            var question = container.CurrentQuestion;
            question.QuestionNumber.Value = "Q7";
            question.QuestionType.Value = "Single/Quantity";
            ((Query_Regular)question.QueryForBase).Column.Value = "Sex";
            container.Save();

            var saved = Saved(engine).Single();
            Assert.Equal("Q7", saved.QuestionNumber.Text);
            Assert.Equal(QuestionTypesEnum.Single, saved.Type);
            Assert.Equal("Sex", saved.Query.Entries[0].Column.Text);
        }

        /// <summary>
        /// Switching to "Matrix" turns the Single's regular query into a Query_Battery. Its one
        /// column, Sex, becomes the battery's only item, and the range "1 to 2" carries over.
        /// </summary>
        [Fact]
        public void ChangingTheTypeConvertsTheQueryWithItsSettings()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            container.Add(Single(engine, "Q1", "1 to 2"));

            container.CurrentQuestion.QuestionType.Value = "Matrix";

            Assert.Equal(QuestionTypesEnum.Battery, container.CurrentQuestion.Type);
            var battery = Assert.IsType<Query_Battery>(container.CurrentQuestion.QueryForBase);
            Assert.Equal("Sex", battery.Items.Single().Column.Value);
            Assert.Equal("1 to 2", battery.Range.Value);
        }

        /// <summary>
        /// Each type text maps to an enum value and a query class. In both cases the column remains
        /// in the first skeleton entry.
        /// </summary>
        [Theory]
        [InlineData("Multiple Choice", QuestionTypesEnum.Multiple, typeof(Query_Multiple))]
        [InlineData("Open-ended", QuestionTypesEnum.OpenEnded, typeof(Query_Open))]
        public void EveryTypeChangeKeepsTheColumn(string typeText, QuestionTypesEnum type, Type queryType)
        {
            var engine = Data.Engine(Raw);
            var question = Single(engine, "Q1", "1 to 2");

            question.QuestionType.Value = typeText;

            Assert.Equal(type, question.Type);
            Assert.IsType(queryType, question.QueryForBase);
            Assert.Equal("Sex", question.QueryForBase.Skeleton.Entries[0].Column.Text);
        }

        /// <summary>
        /// With numbers A, B, A, null, null, both A questions are flagged, but the two unnumbered
        /// questions are not flagged as duplicates of each other. Renaming the second A to C also
        /// clears the first A's flag, so flags are recomputed across the whole container.
        /// </summary>
        [Fact]
        public void DuplicateNumbersAreFlaggedUntilFixed()
        {
            var container = Numbered(Data.Engine(Raw), "A", "B", "A", null, null);
            Func<bool[]> flags = () => container.Questions.Select(q => q.QuestionNumber.IsIncorrect).ToArray();

            Assert.Equal(new[] { true, false, true, false, false }, flags());

            container.Questions[2].QuestionNumber.Value = "C";

            Assert.All(flags(), Assert.False);
        }

        /// <summary>
        /// Each AddNewItemAfterThis adds an item after the one just filled, so a third, empty item
        /// exists at save time. The restored list holds only the two filled texts.
        /// </summary>
        [Fact]
        public void FiltersAndNotesAreSavedWithTheQuestionAndRestored()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            container.Add();
            var items = container.CurrentQuestion.AdditionInfo.Items;

            items[0].Info.Value = "Filter: men";
            items[0].AddNewItemAfterThis();
            items[1].Info.Value = "Note: weighted";
            items[1].AddNewItemAfterThis();
            container.Save();

            var restored = new QuestionsContainer(engine).Questions.Single().AdditionInfo.Items;
            Assert.Equal(new[] { "Filter: men", "Note: weighted" }, restored.Select(i => i.Info.Value));
        }

        /// <summary>
        /// There are two questions, and the second (current) one gets one extra item, giving 1 + 2
        /// = 3 items. Setting Filter raises the settings' Changed event. Afterwards every item, not
        /// only those of the current question, offers the new text.
        /// </summary>
        [Fact]
        public void ALanguageChangeUpdatesTheSuggestionsOfEveryFilterAndNote()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            container.Add();
            container.Add();
            container.CurrentQuestion.AdditionInfo.Items[0].AddNewItemAfterThis();

            engine.Settings.Filter = "Filtre";

            var items = container.Questions.SelectMany(q => q.AdditionInfo.Items).ToArray();
            Assert.Equal(3, items.Length);
            Assert.All(items, i => Assert.Contains("Filtre", i.Info.PossibleValues));
        }

        /// <summary>
        /// With B current, Copy inserts a copy right after it (A, B, B, C) and makes the copy
        /// current at index 2; both Bs are then flagged. MoveDown takes the copy to index 3, the
        /// last place, so only moving up stays possible. MoveUp returns it to index 2 and Remove
        /// deletes it, giving A, B, C back. No question is current afterwards, so Remove and Copy
        /// are disabled.
        /// </summary>
        [Fact]
        public void TheCurrentQuestionIsCopiedMovedAndRemoved()
        {
            var container = Numbered(Data.Engine(Raw), "A", "B", "C");
            container.Questions[1].IsCurrent = true;

            container.Copy();
            Assert.Equal(new[] { "A", "B", "B", "C" }, Numbers(container));
            Assert.Equal(2, container.CurrentIndex);
            Assert.True(container.Questions[1].QuestionNumber.IsIncorrect);

            container.MoveDown();
            Assert.Equal(3, container.CurrentIndex);
            Assert.False(container.CanMoveDown);
            Assert.True(container.CanMoveUp);

            container.MoveUp();
            container.Remove();
            Assert.Equal(new[] { "A", "B", "C" }, Numbers(container));
            Assert.False(container.Questions[1].QuestionNumber.IsIncorrect);
            Assert.Null(container.CurrentQuestion);
            Assert.False(container.CanRemove);
            Assert.False(container.CanCopy);
        }

        /// <summary>
        /// AllSelected takes three values: false with nothing selected, null with some selected,
        /// true with all selected. Selecting a question ends current mode, so CurrentQuestion
        /// becomes null. Clearing AllSelected leaves SelectedQuestions null rather than empty.
        /// </summary>
        [Fact]
        public void SelectAllSelectsEveryQuestionAndEndsCurrentMode()
        {
            var container = Numbered(Data.Engine(Raw), "A", "B", "C");
            Assert.False(container.AllSelected);

            container.Questions[0].IsSelected = true;
            Assert.Null(container.AllSelected);
            Assert.Null(container.CurrentQuestion);

            container.AllSelected = true;
            Assert.All(container.Questions, q => Assert.True(q.IsSelected));
            Assert.True(container.AllSelected);

            container.AllSelected = false;
            Assert.Null(container.SelectedQuestions);
        }

        /// <summary>
        /// A and C are selected with B between them. Copy and both moves are disabled, and only
        /// Remove is enabled; it deletes both selected questions.
        /// </summary>
        [Fact]
        public void ASelectionWithAGapCanOnlyBeRemoved()
        {
            var container = Numbered(Data.Engine(Raw), "A", "B", "C");
            container.Questions[0].IsSelected = true;
            container.Questions[2].IsSelected = true;

            Assert.False(container.CanCopy);
            Assert.False(container.CanMoveUp);
            Assert.False(container.CanMoveDown);
            Assert.True(container.CanRemove);

            container.Remove();
            Assert.Equal(new[] { "B" }, Numbers(container));
        }

        /// <summary>
        /// A and B are selected at the top, so MoveUp is disabled. MoveDown moves the block past C,
        /// giving C, A, B. Copy then inserts a copy of the block after it, giving C, A, B, A, B.
        /// </summary>
        [Fact]
        public void AConsecutiveSelectionMovesAndIsCopiedAsABlock()
        {
            var container = Numbered(Data.Engine(Raw), "A", "B", "C");
            container.Questions[0].IsSelected = true;
            container.Questions[1].IsSelected = true;
            Assert.False(container.CanMoveUp);

            container.MoveDown();
            Assert.Equal(new[] { "C", "A", "B" }, Numbers(container));

            container.Copy();
            Assert.Equal(new[] { "C", "A", "B", "A", "B" }, Numbers(container));
        }

        /// <summary>
        /// A new question with no type cannot be inserted or have its warnings skipped, and calling
        /// InsertIntoTable_End anyway writes no table rows. Setting a type enables both.
        /// </summary>
        [Fact]
        public void AQuestionWithoutATypeCanNeitherBeInsertedNorHaveItsWarningsSkipped()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            container.Add();

            Assert.False(container.CanInsertIntoTable);
            Assert.False(container.CanSkipWarnings);
            container.InsertIntoTable_End();
            Assert.Empty(engine.Workbook.TableRows);

            container.CurrentQuestion.QuestionType.Value = "Single/Quantity";
            Assert.True(container.CanInsertIntoTable);
            Assert.True(container.CanSkipWarnings);
        }

        /// <summary>
        /// After import, Q1's range shows a Warning. SkipWarnings with Q1 current turns it to Ok
        /// and leaves Q2's battery range at Warning.
        /// </summary>
        [Fact]
        public void SkipWarningsClearsTheWarningsOfTheCurrentQuestionOnly()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            container.Import();
            container.Questions[0].IsCurrent = true;
            Func<int, DataStatus.StatusTypes> range = i => ((Query_Regular)container.Questions[i].QueryForBase).Range.MainDataStatus.Status;
            Assert.Equal(DataStatus.StatusTypes.Warning, range(0));

            container.SkipWarnings();

            Assert.Equal(DataStatus.StatusTypes.Ok, range(0));
            Assert.Equal(DataStatus.StatusTypes.Warning, ((Query_Battery)container.Questions[1].QueryForBase).Range.MainDataStatus.Status);
        }

        /// <summary>
        /// Inserting Q1 at the end writes rows whose first cells are Q1, 1, 2, and ends current
        /// mode. Then Q2 and Q3 are selected, and table row 2 (Q1's value 1) is selected. The block
        /// Q2, 0, 1, Q3 lands at row 1, ahead of the whole Q1 question rather than at row 2. Q3
        /// adds only its question row because it has no values.
        /// </summary>
        [Fact]
        public void QuestionsAreInsertedIntoTheTableAtTheEndAndAtTheSelection()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            container.Import();

            container.Questions[0].IsCurrent = true;
            container.InsertIntoTable_End();
            Assert.Null(container.CurrentQuestion);

            container.Questions[1].IsSelected = true;
            container.Questions[2].IsSelected = true;
            engine.Workbook.SelectedTableRow = 2;
            container.InsertIntoTable_CurrentSelection();

            Assert.Equal(new[] { "Q2", "0", "1", "Q3", "Q1", "1", "2" }, engine.Workbook.TableRows.Select(r => r.Cells[0]));
        }

        /// <summary>
        /// The test waits until all three questions have percentages. Before approval, Q1 and Q2
        /// show Warning and Q3 shows Error. ApproveAll turns both warnings into Success and leaves
        /// the error.
        /// </summary>
        [Fact]
        public void ApproveAllHidesTheWarningsButNotTheErrorsOfEveryQuestion()
        {
            var engine = Data.Engine(Raw, Codebook());
            var container = new QuestionsContainer(engine);
            container.Import();
            Data.WaitFor(() => container.Questions.All(q => q.Values.Percent != null));
            Func<DataStatus.StatusTypes[]> statuses = () => container.Questions.Select(q => q.MainDataStatus.Status).ToArray();
            Assert.Equal(new[] { DataStatus.StatusTypes.Warning, DataStatus.StatusTypes.Warning, DataStatus.StatusTypes.Error }, statuses());

            container.ApproveAll();

            Assert.Equal(new[] { DataStatus.StatusTypes.Success, DataStatus.StatusTypes.Success, DataStatus.StatusTypes.Error }, statuses());
        }

        /// <summary>
        /// The test never calls the container's Save. engine.SaveWorkbook alone writes question A
        /// into the saved text, so the engine reaches the container by itself.
        /// </summary>
        [Fact]
        public void TheEngineAsksForTheQuestionsToBeSaved()
        {
            var engine = Data.Engine(Raw);
            Numbered(engine, "A");

            engine.SaveWorkbook();

            Assert.Equal("A", Saved(engine).Single().QuestionNumber.Text);
        }

        /// <summary>
        /// A (not current) and B (current) both count 4 respondents with Sex from 1 to 2. Replacing
        /// the raw data with two respondents recalculates B to 2 at once. A keeps 4 until it is
        /// made current, then gives 2.
        /// </summary>
        [Fact]
        public void ARawDataChangeRecalculatesTheCurrentQuestionNowAndAnotherWhenItBecomesCurrent()
        {
            var engine = Data.Engine(Raw);
            var container = new QuestionsContainer(engine);
            container.Add(Single(engine, "A", "1 to 2"), setCurrent: false);
            container.Add(Single(engine, "B", "1 to 2"));
            Assert.Equal(4, Abs(container.Questions[0]));

            engine.Workbook.SetRawData(new[] { "Sex" }, new[] { new double?[] { 1 }, new double?[] { 2 } });

            Assert.Equal(2, Abs(container.Questions[1]));
            Assert.Equal(4, Abs(container.Questions[0]));

            container.Questions[0].IsCurrent = true;
            Assert.Equal(2, Abs(container.Questions[0]));
        }
    }
}
