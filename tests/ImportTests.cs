using System.Linq;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.MainWizard;
using Xunit;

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
    }
}
