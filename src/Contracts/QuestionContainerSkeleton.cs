using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// The saved questions of a workbook.
    /// </summary>
    [DataContract]
    public class QuestionContainerSkeleton
    {
        public QuestionContainerSkeleton()
        {
            EnsureDefaults();
        }

        [DataMember]
        public List<QuestionSkeleton> Questions
        {
            get; set;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            EnsureDefaults();
        }

        private void EnsureDefaults()
        {
            Questions ??= new List<QuestionSkeleton>();
        }
    }
}
