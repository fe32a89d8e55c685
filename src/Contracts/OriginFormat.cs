namespace Teldetix.Contracts.Questions
{
    /// <summary>
    /// Format of the codebook selection to import from. None means no format is selected.
    /// </summary>
    public enum OriginFormat
    {
        None = 0,
        CONFIRM = 1,
        EFS = 2,
        NTABLE = 3,
        Ntable = NTABLE,
        SourceAndOptions = NTABLE
    }
}
