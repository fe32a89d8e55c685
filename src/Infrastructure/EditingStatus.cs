namespace Teldetix.WpfDataGrid
{
    /// <summary>
    /// Editing state of a sheet range.
    /// </summary>
    public enum EditingStatus
    {
        Protected,
        ChartsheetProtected
    }
}
