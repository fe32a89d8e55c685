/*
 * Data grid typed to ValueItem rows, adding nothing to CustomDataGrid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Teldetix.Ntable.MainWizard;

internal class ValuesDataGrid: CustomDataGrid<ValueItem>
{
	public ValuesDataGrid()
	{
	}
}
