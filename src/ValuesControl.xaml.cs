/*
 * Code-behind for a grid of ValueItem rows whose DataContext is a Values object. CorrectWidths
 * sizes the Abs and Percent columns and their total counterparts from TextBlockAbs and
 * TextBlockPercent, then gives the leftover width to the label column. Size changes and copying a
 * selection rerun it. When a cell starts editing, its TextBox gets a context menu with clipboard
 * commands and bold/italic toggles, which flip the code or label flags on the row's ValueItem. The
 * range column's editor also gets a background that reflects protection status.
 */
#nullable enable

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Teldetix.WpfDataGrid;
using MessageBox = System.Windows.MessageBox;

namespace Teldetix.Ntable.MainWizard
{
internal partial class ValuesControl : System.Windows.Controls.UserControl
{
	public ValuesControl()
	{
		this.InitializeComponent();

		// Appended, after a separator, to the context menu the grid already has.
		MenuItem menuCopyRanges = new MenuItem
		{
			Header = "Copy Ranges",
		};
		menuCopyRanges.Click += this.MenuCopyRange_Click;
		this.DataGrid.ContextMenu.Items.Add(new Separator());
		this.DataGrid.ContextMenu.Items.Add(menuCopyRanges);
	}

//================================================================================

	private Values Values
	{
		// A DataContext of any other type fails this cast.
		get { return (Values)this.DataContext; }
	}

//================================================================================

	private void MenuCopyRange_Click(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			// Ranges follow selection order and are joined with "; ": rows with ranges A1:A3 and
			// B2 give "A1:A3; B2".
			string[] ranges = this.DataGrid.SelectedItems.Cast<ValueItem>().
				Select(i => i.Range.Value).ToArray();
			Clipboard.SetText(String.Join("; ", ranges));
		});
	}

//--------------------------------------------------------------------------------

	private void CorrectWidths()
	{
		// When both are narrower than 40, all four columns get the wider width plus 4, so they
		// match: widths 25 and 31 give 35 each. Otherwise each column gets its own width plus 4.
		if (this.TextBlockAbs.ActualWidth < 40 && this.TextBlockPercent.ActualWidth < 40)
		{
			double width = Math.Max(this.TextBlockAbs.ActualWidth,
				this.TextBlockPercent.ActualWidth) + 4;
			this.ColumnAbs.Width = new DataGridLength(width);
			this.ColumnPercent.Width = new DataGridLength(width);
			this.ColumnTotalAbs.Width = new GridLength(width);
			this.ColumnTotalPercent.Width = new GridLength(width);
		}
		else
		{
			this.ColumnAbs.Width = new DataGridLength(this.TextBlockAbs.ActualWidth + 4);
			this.ColumnPercent.Width = new DataGridLength(this.TextBlockPercent.ActualWidth + 4);
			this.ColumnTotalAbs.Width = new GridLength(this.TextBlockAbs.ActualWidth + 4);
			this.ColumnTotalPercent.Width = new GridLength(this.TextBlockPercent.ActualWidth + 4);
		}

		// Going through 0 before Auto makes the range column re-measure to its current content
		// instead of keeping its old width.
		this.ColumnRange.Width = new DataGridLength(0);
		this.ColumnRange.Width = DataGridLength.Auto;
		// Example: a grid of 500 with code 50, range 200, and abs and percent 40 each leaves 500 −
		// 50 − 200 − 40 − 40 − 2 = 168.
		double freeSpace = this.DataGrid.ActualWidth - this.ColumnCode.ActualWidth -
			this.ColumnRange.ActualWidth - this.ColumnAbs.ActualWidth -
			this.ColumnPercent.ActualWidth - 2;
		// Below the label's minimum, the label is held at that minimum and the range column takes
		// the rest. With a minimum of 200 in the example above, once the label measures 200 the
		// range gets 500 − 50 − 200 − 40 − 40 − 2 = 168.
		if (freeSpace < this.ColumnLabel.MinWidth)
		{
			this.ColumnLabel.Width = new DataGridLength(this.ColumnLabel.MinWidth);
			this.ColumnRange.Width = new DataGridLength(this.DataGrid.ActualWidth -
				this.ColumnCode.ActualWidth - this.ColumnLabel.ActualWidth -
				this.ColumnAbs.ActualWidth - this.ColumnPercent.ActualWidth - 2);
		}
		else
		{
			this.ColumnLabel.Width = new DataGridLength(freeSpace);
		}
	}

//--------------------------------------------------------------------------------

	private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(this.CorrectWidths);
	}

//--------------------------------------------------------------------------------

	private void LabelTotal_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(this.CorrectWidths);
	}

	private void LabelTotal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(this.Values.SelectCells);
	}

//--------------------------------------------------------------------------------

	private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			DataGridRow row = e.Row;
			// Configuration waits for the cell's next LayoutUpdated and then detaches itself, so
			// it runs once per edit whether or not the content turns out to be a TextBox.
			FrameworkElement? element = e.Column.GetCellContent(row);
			DataGridCell? parent = element?.Parent as DataGridCell;
			EventHandler? parent_LayoutUpdated = null;
			parent_LayoutUpdated = (sender1, e1) => AddIn.ExecIfPossibleSafeNoMessages(() =>
			{
				if (parent != null && parent.Content is TextBox textBox)
				{
					if (e.Column == this.ColumnRange)
					{
						this.SkipWarningIfNeed();

						// Based on the editor's current style, with only two status triggers:
						// Protected gives a light red background, ChartsheetProtected gives
						// PeachPuff. The bindings resolve against the row's ValueItem, which is
						// the text box's DataContext.
						Style newStyle = new Style(typeof(TextBox), textBox.Style);

						var trueForProtected = new DataTrigger { Value = EditingStatus.Protected };
						trueForProtected.Binding = new Binding("Range.DataStatus.Status");
						trueForProtected.Setters.Add(new Setter
						{
							Property = Control.BackgroundProperty,
							Value = new SolidColorBrush(Color.FromRgb(255, 124, 128)),
						});
						var trueForSheetProtected = new DataTrigger
						{
							Value = EditingStatus.ChartsheetProtected,
						};
						trueForSheetProtected.Binding = new Binding("Range.DataStatus.Status");
						trueForSheetProtected.Setters.Add(new Setter
						{
							Property = Control.BackgroundProperty,
							Value = Brushes.PeachPuff,
						});

						newStyle.Triggers.Clear();
						newStyle.Triggers.Add(trueForProtected);
						newStyle.Triggers.Add(trueForSheetProtected);

						textBox.Style = newStyle;
					}

					// A fresh menu is built per edit, and every item targets this text box.
					textBox.ContextMenu = new ContextMenu();

					MenuItem menuCut = new MenuItem
					{
						Command = ApplicationCommands.Cut,
						CommandTarget = textBox,
					};
					textBox.ContextMenu.Items.Add(menuCut);

					MenuItem menuCopy = new MenuItem
					{
						Command = ApplicationCommands.Copy,
						CommandTarget = textBox,
					};
					textBox.ContextMenu.Items.Add(menuCopy);

					MenuItem menuPaste = new MenuItem
					{
						Command = ApplicationCommands.Paste,
						CommandTarget = textBox,
					};
					textBox.ContextMenu.Items.Add(menuPaste);

					textBox.ContextMenu.Items.Add(new Separator());

					// The commands are created per edit and bound on the text box itself. The
					// column passed as the parameter tells the handlers which flags to flip.
					RoutedUICommand boldCommand = new RoutedUICommand("Toggle Bold",
						"ToggleBold", typeof(TextBox));
					MenuItem menuBold = new MenuItem
					{
						Command = boldCommand,
						CommandTarget = textBox,
						CommandParameter = e.Column,
					};
					textBox.CommandBindings.Add(new CommandBinding(boldCommand,
						this.ToggleBoldExecutedRoutedEventHandler,
						this.CanExecuteRoutedEventHandler));
					textBox.ContextMenu.Items.Add(menuBold);

					RoutedUICommand italicCommand = new RoutedUICommand("Toggle Italic",
						"ToggleItalic", typeof(TextBox));
					MenuItem menuItalic = new MenuItem
					{
						Command = italicCommand,
						CommandTarget = textBox,
						CommandParameter = e.Column,
					};
					textBox.CommandBindings.Add(new CommandBinding(italicCommand,
						this.ToggleItalicExecutedRoutedEventHandler,
						this.CanExecuteRoutedEventHandler));
					textBox.ContextMenu.Items.Add(menuItalic);

					textBox.TextWrapping = TextWrapping.Wrap;
				}
				parent.LayoutUpdated -= parent_LayoutUpdated;
			});
			parent.LayoutUpdated += parent_LayoutUpdated;
		});
	}

//--------------------------------------------------------------------------------

	private void ToggleBoldExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			if (e.OriginalSource is TextBox textBox)
			{
				ValueItem valueItem = (ValueItem)textBox.DataContext;
				// Only the code and label columns have these flags; any other column is ignored
				// here.
				if (e.Parameter == this.ColumnCode)
				{
					valueItem.CodeBold = !valueItem.CodeBold;
				}
				else if (e.Parameter == this.ColumnLabel)
				{
					valueItem.LabelBold = !valueItem.LabelBold;
				}
			}
		});
	}

	private void ToggleItalicExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			if (e.OriginalSource is TextBox textBox)
			{
				ValueItem valueItem = (ValueItem)textBox.DataContext;
				if (e.Parameter == this.ColumnCode)
				{
					valueItem.CodeItalic = !valueItem.CodeItalic;
				}
				else if (e.Parameter == this.ColumnLabel)
				{
					valueItem.LabelItalic = !valueItem.LabelItalic;
				}
			}
		});
	}

	private void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e)
	{
		// Disables the bold and italic items in every column except code and label, the range
		// column included.
		e.CanExecute = e.Parameter == this.ColumnCode || e.Parameter == this.ColumnLabel;
	}

//--------------------------------------------------------------------------------

	private void ButtonCopySelection_Click(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			this.Values.CopySelectionFromExcel();
			// The first call uses the old measurements. UpdateLayout then measures the copied
			// content, so the second call works from current widths.
			this.CorrectWidths();
			this.DataGrid.UpdateLayout();
			this.CorrectWidths();
		});
	}

	private void ButtonSetIndents_Click(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(this.Values.SetIndentsForOpen);
	}

//--------------------------------------------------------------------------------

	private void SkipWarningIfNeed()
	{
		try
		{
			// For a range-column current cell, auto-fill is turned off through its row's range.
			// Any exception, such as from a current item that is not a ValueItem, is swallowed so
			// editing goes on.
			if (this.DataGrid.CurrentCell.Column == this.ColumnRange)
			{
				ValueItem valueItem = (ValueItem)this.DataGrid.CurrentCell.Item;
				valueItem.Range.TurnOffAutoFillIfNotEmpty();
			}
		}
		catch
		{
		}
	}

//--------------------------------------------------------------------------------

	private void TextBlockAbs_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(this.CorrectWidths);
	}
}
}
