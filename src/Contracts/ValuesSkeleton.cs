using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Saved rows of a question's values grid.
    /// </summary>
    [DataContract]
    public class ValuesSkeleton
    {
        [DataContract]
        public class Entry
        {
            public Entry()
            {
                EnsureDefaults();
            }

            [DataMember]
            public string Code
            {
                get; set;
            }

            [DataMember]
            public bool CodeBold
            {
                get; set;
            }

            [DataMember]
            public bool CodeItalic
            {
                get; set;
            }

            [DataMember]
            public FieldSkeleton Range
            {
                get; set;
            }

            [DataMember]
            public FieldSkeleton Text
            {
                get; set;
            }

            [DataMember]
            public bool TextBold
            {
                get; set;
            }

            [DataMember]
            public bool TextItalic
            {
                get; set;
            }

            [DataMember]
            public int TextGrayLevel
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
                Range ??= new FieldSkeleton();
                Text ??= new FieldSkeleton();
            }
        }

        public ValuesSkeleton()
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
