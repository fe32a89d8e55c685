using System.Runtime.Serialization;

namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Saved state of one field. A null flag means "not saved": loading keeps the field's current
    /// value.
    /// </summary>
    [DataContract]
    public class FieldSkeleton
    {
        [DataMember]
        public string Text
        {
            get; set;
        }

        [DataMember]
        public bool? TextIsAutoFilled
        {
            get; set;
        }

        [DataMember]
        public bool? WarningIfIsAutoFilled
        {
            get; set;
        }

        [DataMember]
        public bool? WarningIfIsEmpty
        {
            get; set;
        }
    }
}
