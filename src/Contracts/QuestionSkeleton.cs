using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Saved question. Query stays null for a question without a type.
    /// </summary>
    [DataContract]
    public class QuestionSkeleton
    {
        public QuestionSkeleton()
        {
            EnsureDefaults();
        }

        /// <summary>
        /// Derived from the query; not saved.
        /// </summary>
        public QuestionTypesEnum Type
        {
            get { return Query?.Type ?? QuestionTypesEnum.Empty; }
        }

        [DataMember]
        public ValuesSkeleton Values
        {
            get; set;
        }

        [DataMember]
        public FormulasSkeleton Formulas
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton QuestionNumber
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton QuestionText
        {
            get; set;
        }

        [DataMember]
        public bool HideRowsIfSmall
        {
            get; set;
        }

        [DataMember]
        public QuerySkeleton Query
        {
            get; set;
        }

        [DataMember]
        public List<string> Filters
        {
            get; set;
        }

        [DataMember]
        public DataStatus.StatusTypes MainDataStatus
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
            Values ??= new ValuesSkeleton();
            Formulas ??= new FormulasSkeleton();
            QuestionNumber ??= new FieldSkeleton();
            QuestionText ??= new FieldSkeleton();
            Filters ??= new List<string>();
        }
    }
}
