namespace Teldetix.Ntable.MainWizard
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for QueryMultipleControl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry", Justification = "MSBUILD:")]
    internal partial class QueryMultipleControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryMultipleControl" /> class.
        /// </summary>
        public QueryMultipleControl()
        {
            // The XAML event handlers wired by InitializeComponent all read Model, so they expect
            // the DataContext to be a Query_Multiple before the user can interact.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        private Query_Multiple Model
        {
            // This is a hard cast, so a DataContext of any other type throws InvalidCastException
            // here rather than returning null.
            get { return (Query_Multiple) this.DataContext; }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the Label control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Every handler goes through ExecIfPossibleSafeNoMessages, so a failure in the model
            // action does not show a message to the user.
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.SelectCellsBase);
        }

        /// <summary>
        /// Handles the Click event of the ButtonCopyExcelSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonCopyExcelSelection_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.CopyExcelSelection);
        }

        /// <summary>
        /// Handles the KeyUp event of the TextBoxBasisRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TextBoxBasisRange_KeyUp(object sender, KeyEventArgs e)
        {
            // Key presses, mouse presses and focus on the basis range box all call the same
            // method, so each way into the box gets the same handling.
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.BasisRange.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the TextBoxBasisRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBoxBasisRange_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.BasisRange.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the GotFocus event of the TextBoxBasisRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBoxBasisRange_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.BasisRange.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the TextBoxValueToValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBoxValueToValue_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The value-to-count box gets the same three triggers as the basis range box; keep the
            // two sets matching when adding events.
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.ValueToCount.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the GotFocus event of the TextBoxValueToValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBoxValueToValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.ValueToCount.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the KeyUp event of the TextBoxValueToValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TextBoxValueToValue_KeyUp(object sender, KeyEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Model.ValueToCount.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the GotFocus event of the ComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each item row has its own DataContext, so the item is taken from the sender rather
            // than from Model. The null-conditional casts make a row that is not a
            // QueryItem_Multiple do nothing.
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as QueryItem_Multiple)?.Column
                            .TurnOffAutoFillIfNotEmpty();
                    });
        }

        /// <summary>
        /// Handles the Click event of the ButtonPlus control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The item comes from the clicked button's DataContext, so the new item goes in after
            // that row and not after the current query.
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as QueryItem_Multiple)?.AddNewItemAfterThis();
                    });
        }

        /// <summary>
        /// Handles the Click event of the ButtonTrash control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonTrash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A sender whose DataContext is not a QueryItem_Multiple is ignored, so nothing is
            // removed.
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as QueryItem_Multiple)?.Remove();
                    });
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the LabelAbsOrPercent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void LabelAbsOrPercent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This selects the cells of this one item, unlike the panel label, which calls
            // SelectCellsBase on the whole query.
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as QueryItem_Multiple)?.SelectCells();
                    });
        }
    }
}
