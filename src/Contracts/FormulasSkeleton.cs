using System.Collections.Generic;
using System.Runtime.Serialization;
using Teldetix.Ntable.MainWizard;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Saved rows of a question's formulas grid.
    /// </summary>
    [DataContract]
    public class FormulasSkeleton
    {
        [DataContract]
        public class Entry
        {
            public Entry()
            {
                SetDefaultKinds();
                EnsureDefaults();
            }

            [DataMember]
            public FieldSkeleton Text
            {
                get; set;
            }

            [DataMember]
            public FieldSkeleton Range
            {
                get; set;
            }

            [DataMember]
            public TabulationType TabulationType
            {
                get; set;
            }

            [DataMember]
            public FormulaShowState ShowState
            {
                get; set;
            }

            /// <summary>
            /// Index of the numerator row among the saved entries; null when the row is not a
            /// percent-of-row formula or the numerator was not saved with it.
            /// </summary>
            [DataMember]
            public int? PartInPercent_NumeratorIndex
            {
                get; set;
            }

            /// <summary>
            /// Label of the numerator row, used when the index does not resolve.
            /// </summary>
            [DataMember]
            public string PartInPercent_NumeratorName
            {
                get; set;
            }

            [DataMember]
            public double? PartInPercent_NumeratorValue
            {
                get; set;
            }

            [DataMember]
            public string PartInPercent_NamedRange
            {
                get; set;
            }

            [DataMember]
            public double? PartInPercent_NamedRangeValue
            {
                get; set;
            }

            /// <summary>
            /// Runs before the saved members are read, so members missing from older data keep
            /// these defaults.
            /// </summary>
            [OnDeserializing]
            private void OnDeserializing(StreamingContext context)
            {
                SetDefaultKinds();
            }

            [OnDeserialized]
            private void OnDeserialized(StreamingContext context)
            {
                EnsureDefaults();
            }

            private void SetDefaultKinds()
            {
                TabulationType = TabulationType.Regular;
                ShowState = FormulaShowState.SubQuestion;
            }

            private void EnsureDefaults()
            {
                Text ??= new FieldSkeleton();
                Range ??= new FieldSkeleton();
            }
        }

        public FormulasSkeleton()
        {
            EnsureDefaults();
        }

        [DataMember]
        public List<Entry> Entries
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
            Entries ??= new List<Entry>();
        }
    }
}
