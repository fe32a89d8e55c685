using System.Collections.Generic;
using System.Runtime.Serialization;
using Teldetix.Utils;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Saved query of a question. The ranges stay null unless the question's type uses them.
    /// </summary>
    [DataContract]
    public class QuerySkeleton
    {
        [DataContract]
        public class Entry
        {
            public Entry()
            {
                EnsureDefaults();
            }

            [DataMember]
            public FieldSkeleton Column
            {
                get; set;
            }

            [DataMember]
            public FieldSkeleton Text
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
                Column ??= new FieldSkeleton();
                Text ??= new FieldSkeleton();
            }
        }

        public QuerySkeleton()
        {
            EnsureDefaults();
        }

        [DataMember]
        public QuestionTypesEnum Type
        {
            get; set;
        }

        [DataMember]
        public List<Entry> Entries
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton Range_Regular
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton Range_Multiple
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton Range_Open
        {
            get; set;
        }

        [DataMember]
        public FieldSkeleton ValueToCount_Multiple
        {
            get; set;
        }

        [DataMember]
        public string Restriction
        {
            get; set;
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public QuerySkeleton Clone()
        {
            return UtilSerialization.DeserializeDataContract<QuerySkeleton>(UtilSerialization.SerializeDataContract(this));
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
