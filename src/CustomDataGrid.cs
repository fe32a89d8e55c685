/*
 * A WPF DataGrid bound to a BaseGrid<T> through its DataContext, with a copy, paste, delete and
 * insert context menu whose actions change the model's Items rather than the grid's rows. Paste
 * splits clipboard text into tab-separated rows and hands them to the model at the selected row
 * and current column. Two events let the owner react: CorrectColumnWidthRequest after loading and
 * editing, and SkipWarningRequest after edits, selections and key releases. Pressing Tab out of
 * the last visible input column on the last row appends a new row and moves focus to its first
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Teldetix.Ntable.MainWizard
{
    class CustomDataGrid<T> : DataGrid
        where T : BaseGridItem
    {
        /// <summary>
        /// Raised once on Loaded and twice per cell edit, around a layout pass.
        /// </summary>
        public event Action CorrectColumnWidthRequest;

        public CustomDataGrid()
        {
            // Copy gets no binding here and is left to DataGrid's own copy support; Paste and
            // Delete are bound below, and the two insert items use Click handlers.
            ContextMenu cm = new ContextMenu();
            var menuItemCopy = new MenuItem
                               {
                                   Header = "Copy",
                                   Command = ApplicationCommands.Copy,
                                   CommandTarget = this
                               };
            var menuItemPaste = new MenuItem
                                {
                                    Header = "Paste",
                                    Command = ApplicationCommands.Paste,
                                    CommandTarget = this
                                };
            var menuItemDelete = new MenuItem
                                 {
                                     Header = "Delete",
                                     Command = ApplicationCommands.Delete,
                                     CommandTarget = this
                                 };
            var menuItemInsertBefore = new MenuItem
                              {
                                  Header = "Insert Before",
                              };
            menuItemInsertBefore.Click += MenuItemInsertBefore_Click;
            var menuItemInsertAfter = new MenuItem
                              {
                                  Header = "Insert After",
                              };
            menuItemInsertAfter.Click += MenuItemInsertAfter_Click;
            cm.Items.Add(menuItemCopy);
            cm.Items.Add(menuItemPaste);
            cm.Items.Add(new Separator());
            cm.Items.Add(menuItemDelete);
            cm.Items.Add(new Separator());
            cm.Items.Add(menuItemInsertBefore);
            cm.Items.Add(menuItemInsertAfter);
            ContextMenu = cm;
            // CanExecute is always true, so Paste and Delete stay enabled even with an empty
            // clipboard or no selection; the executed handlers check those cases themselves.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteExecutedRoutedEventHandler, CanExecuteRoutedEventHandler));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteExecutedRoutedEventHandler, CanExecuteRoutedEventHandler));
            Loaded += DataGrid_Loaded;
            CellEditEnding += DataGrid_CellEditEnding;

            PreviewMouseRightButtonDown += DataGrid_PreviewMouseRightButtonDown;

            PreviewMouseWheel += DataGrid_PreviewMouseWheel;
            // Registered through AddHandler so that Selected events bubbling up from child
            // elements also reach this grid.
            AddHandler(SelectedEvent, new RoutedEventHandler(DataGrid_Selected));
            MouseDoubleClick += DataGrid_MouseDoubleClick;
            KeyUp += DataGrid_KeyUp;

            LostKeyboardFocus += CustomDataGrid_LostKeyboardFocus;
        }

        void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                // The click may land on the cell itself or on an element directly inside it, so
                // the source's Parent is tried as well; updating CurrentColumn makes a following
                // Paste start at the clicked column.
                var cell = e.OriginalSource as DataGridCell ?? ((FrameworkElement) e.OriginalSource).Parent as DataGridCell;
                if (cell != null)
                {
                    CurrentColumn = cell.Column;
                }
            });
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (CorrectColumnWidthRequest != null)
                AddIn.ExecIfPossibleSafeNoMessages(CorrectColumnWidthRequest);
        }

        void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                           {
                                               // Width correction runs both before and after
                                               // UpdateLayout, so the second pass works on sizes
                                               // measured with the edited content.
                                               if (CorrectColumnWidthRequest != null)
                                                   CorrectColumnWidthRequest();
                                               UpdateLayout();
                                               if (CorrectColumnWidthRequest != null)
                                                   CorrectColumnWidthRequest();
                                               SkipWarningIfNeed();
                                           });
        }

        void PasteExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                if (Clipboard.ContainsText())
                {
                    // Lines split on Environment.NewLine with empty lines dropped, and cells split
                    // on tabs with empty cells kept; for example "a\tb" and "\tc" on two lines
                    // give [["a","b"],["","c"]].
                    var rows = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(new[] { "\t" }, StringSplitOptions.None)).ToList();
                    // More than 1000 rows aborts the whole paste with a message, and nothing is
                    // inserted.
                    if (rows.Count > 1000)
                    {
                        MessageBox.Show("Too many rows to insert. Maximum allowed number of rows is 1000.", "Selection Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    var rowIndex = SelectedIndex;
                    // DisplayIndex is the column's visual position, which can differ from its
                    // position in Columns when columns have been reordered.
                    var colIndex = CurrentColumn.DisplayIndex;
                    Model.Paste(rows, rowIndex, colIndex);
                }
            });
        }

        void DeleteExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                var indices = new List<int>();
                foreach (var item in SelectedItems)
                {
                    // The last grid item is never deleted, even when it is selected.
                    var index = Items.IndexOf(item);
                    if (index != Items.Count - 1)
                        indices.Add(index);
                }
                // The selection is cleared before any removal.
                SelectedIndex = -1;
                // Removing from the highest index down keeps the lower indices valid; for indices
                // {1, 3}, item 3 goes first and then item 1. Grid indices are used directly on
                // Model.Items, so both lists must share one order.
                indices = indices.OrderByDescending(i => i).ToList();
                foreach (var index in indices)
                    Model.Items.RemoveAt(index);
            });
        }

        private static void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        static void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                // The grid's wheel event is marked handled and re-raised as a MouseWheel event on
                // the parent, so an enclosing scroll container scrolls instead of the grid.
                if (!e.Handled)
                {
                    e.Handled = true;
                    MouseWheelEventArgs eNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eNew.RoutedEvent = MouseWheelEvent;
                    eNew.Source = sender;
                    var parent = ((Control) sender).Parent as UIElement;
                    if (parent != null)
                        parent.RaiseEvent(eNew);
                }
            });
        }

        /// <summary>
        /// DataContext must be a BaseGrid&lt;T&gt;; any other value makes the cast throw.
        /// </summary>
        BaseGrid<T> Model
        {
            get
            {
                return (BaseGrid<T>)DataContext;
            }
        }

        private void MenuItemInsertBefore_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                           {
                                               if (SelectedCells.Count > 0)
                                               {
                                                   // Inserts as many new items as there are selected
                                                   // rows, all at the smallest selected index; with
                                                   // rows 2 and 5 selected, two new items go in at
                                                   // index 2.
                                                   var minIndex = SelectedItems.Cast<T>().Select(i => Model.Items.IndexOf(i)).Min();
                                                   var itemsCount = SelectedItems.Count;
                                                   for (var i = 0; i < itemsCount; i++)
                                                       Model.InsertNew(minIndex);
                                               }
                                           });
        }

        private void MenuItemInsertAfter_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                           {
                                               if (SelectedCells.Count > 0)
                                               {
                                                   // Same count as Insert Before, placed after the
                                                   // highest selected index; with rows 2 and 5
                                                   // selected, two new items go in at index 6.
                                                   var maxIndex = SelectedItems.Cast<T>().Select(i => Model.Items.IndexOf(i)).Max();
                                                   var itemsCount = SelectedItems.Count;
                                                   for (var i = 0; i < itemsCount; i++)
                                                       Model.InsertNew(maxIndex + 1);
                                               }
                                           });
        }

        /// <summary>
        /// Raised after cell edits, Selected events and every key release.
        /// </summary>
        public event Action SkipWarningRequest;

        private void SkipWarningIfNeed()
        {
            if (SkipWarningRequest != null)
                SkipWarningRequest();
        }

        void DataGrid_Selected(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(SkipWarningIfNeed);
        }

        /// <summary>
        /// Columns from this index on are treated as result columns; the columns before it are the
        /// input columns searched by the focus handler.
        /// </summary>
        public int FirstResultColumn { get; set; }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                           {
                                               var element = e.MouseDevice.DirectlyOver as FrameworkElement;
                                               if (element != null)
                                               {
                                                   var cell = element.Parent as DataGridCell;
                                                   if (cell != null)
                                                   {
                                                       // The loop only tests whether the double-clicked
                                                       // cell sits at or after FirstResultColumn; if so,
                                                       // the model selects cells for the selected row.
                                                       for (int i = FirstResultColumn; i < Columns.Count; i++)
                                                       {
                                                           if (cell.Column == Columns[i])
                                                           {
                                                               Model.SelectCells(SelectedIndex);
                                                           }
                                                       }
                                                   }
                                               }
                                           });
        }

        private void DataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(SkipWarningIfNeed);
        }

        void CustomDataGrid_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                if (!(e.OldFocus is DataGridCell))
                    return;
                var cell = (DataGridCell)e.OldFocus;
                var lastColumnIndex = -1;
                // Walks back from the column just before FirstResultColumn to find the last
                // visible input column; with FirstResultColumn 4, column 3 hidden and column 2
                // visible, it picks 2. If no such column is visible, nothing happens.
                for (int i = FirstResultColumn - 1; i >= 0; i--)
                {
                    if (Columns[i].Visibility == Visibility.Visible)
                    {
                        lastColumnIndex = i;
                        break;
                    }
                }
                if (lastColumnIndex == -1) return;
                // Acts only when focus leaves that column on the model's last row while Tab is
                // held.
                if (cell.Column == Columns[lastColumnIndex] && SelectedIndex == Model.Items.Count - 1 && Keyboard.IsKeyDown(Key.Tab))
                {
                    // Declared null first so the lambda can unsubscribe itself, which makes it run
                    // once, on the collection change that InsertNew causes, when the new row
                    // already exists.
                    NotifyCollectionChangedEventHandler items_CollectionChanged = null;
                    items_CollectionChanged = new NotifyCollectionChangedEventHandler((sender1, e1) => AddIn.ExecIfPossibleSafeNoMessages(() =>
                                                                                      {
                                                                                          Focus();
                                                                                          // Moves the current cell to the first column of the
                                                                                          // new last item and selects that row.
                                                                                          CurrentCell = new DataGridCellInfo(Model.Items.Last(), Columns[0]);
                                                                                          SelectedIndex = Model.Items.Count - 1;
                                                                                          Model.Items.CollectionChanged -= items_CollectionChanged;
                                                                                      }));
                    Model.Items.CollectionChanged += items_CollectionChanged;
                    // Appends at the end, at index Items.Count.
                    Model.InsertNew(Model.Items.Count);
                }
            });
        }
    }
}
