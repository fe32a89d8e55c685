using System;

namespace Teldetix.Ntable.Errors
{
    /// <summary>
    /// No or an unknown source format is selected for the import.
    /// </summary>
    public class SourceTypeIsNotSelectedException : Exception
    {
        public SourceTypeIsNotSelectedException()
            : base("The source type is not selected.")
        {
        }
    }

    /// <summary>
    /// The selection has more rows than the engine reads at once.
    /// </summary>
    public class TooMuchRowsAreSelectedException : Exception
    {
        public TooMuchRowsAreSelectedException(string message)
            : base(message)
        {
        }
    }
}
