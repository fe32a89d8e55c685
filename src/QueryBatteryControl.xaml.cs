/*
 * Code-behind for a battery query editor bound to a Query_Battery. Range text box events turn off
 * the range's auto fill once it is not empty. Row controls find their QueryItem_Battery through
 * the sender's DataContext and then add, remove, select cells or make the row current. All work
 * runs through AddIn.ExecIfPossibleSafeNoMessages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teldetix.Controls;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// Interaction logic for QueryBatteryControl.xaml
    /// </summary>
    internal partial class QueryBatteryControl
    {
        public QueryBatteryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Direct cast of the DataContext; the range handlers need it to be a Query_Battery.
        /// </summary>
        private Query_Battery Query => (Query_Battery)DataContext;

        /// <summary>
        /// Mouse down, key up and focus all call the same TurnOffAutoFillIfNotEmpty, so any
        /// interaction with the range box counts.
        /// </summary>
        private void TextBoxRange_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Query.Range.TurnOffAutoFillIfNotEmpty);
        }

        private void TextBoxRange_KeyUp(object sender, KeyEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Query.Range.TurnOffAutoFillIfNotEmpty);
        }

        private void TextBoxRange_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Query.Range.TurnOffAutoFillIfNotEmpty);
        }

        private void ComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                                               () =>
                                               {
                                                   // The row comes from the sender's DataContext.
                                                   // Null-conditional calls make a sender without a
                                                   // QueryItem_Battery a no-op instead of an error.
                                                   var item = (sender as FrameworkElement)?.DataContext as QueryItem_Battery;
                                                   item?.Column.TurnOffAutoFillIfNotEmpty();
                                                   item?.SetCurrent();
                                               });
        }

        private void ButtonPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   var item = (sender as FrameworkElement)?.DataContext as QueryItem_Battery;
                                                   item?.AddNewItemAfterThis();
                                               });
        }

        private void ButtonTrash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                                               () =>
                                               {
                                                   var item = (sender as FrameworkElement)?.DataContext as QueryItem_Battery;
                                                   item?.Remove();
                                               });
        }

        /// <summary>
        /// A double click selects the item's cells and also marks the item as current.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                () =>
                {
                    var item = (sender as FrameworkElement)?.DataContext as QueryItem_Battery;
                    item?.SelectCells();
                    item?.SetCurrent();
                });
        }

        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                () =>
                {
                    var item = (sender as FrameworkElement)?.DataContext as QueryItem_Battery;
                    item?.SetCurrent();
                });
        }
    }
}
