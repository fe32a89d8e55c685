namespace Teldetix.Ntable.MainWizard;

/// <summary>
/// Binds the generic grid to FormulaItem rows so it can be used from XAML.
/// </summary>
internal class FormulasDataGrid : CustomDataGrid<FormulaItem>
{
}
