namespace Teldetix.Ntable.MainWizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for QueryOpenControl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry", Justification = "MSBUILD:")]
    internal partial class QueryOpenControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryOpenControl" /> class.
        /// </summary>
        public QueryOpenControl()
        {
            // The handlers in this control cast the DataContext to Query_Open, so it must hold
            // that type before they run.
            this.InitializeComponent();
        }

        private Query_Open Query
        {
            // This is a hard cast, so a DataContext of another type throws here.
            get { return (Query_Open) this.DataContext; }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the Label control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.SelectCells);
        }

        /// <summary>
        /// Handles the DataContextChanged event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        // A null or empty column list skips scrolling. This also keeps the index
                        // below from becoming -1.
                        if (this.Query.SelectedColumns != null && this.Query.SelectedColumns.Length != 0)
                        {
                            // The target is capped at the fourth entry. For example, with 10
                            // columns it scrolls to index 3, and with 2 columns it scrolls to
                            // index 1, so the first few selections come into view.
                            var index = Math.Min(this.Query.SelectedColumns.Length - 1, 3);
                            this.ListBox.ScrollIntoView(this.Query.SelectedColumns[index]);
                        }
                    });
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the TextBoxRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void TextBoxRange_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The range box reacts to a mouse press, a key press and getting focus, so clicking,
            // typing and tabbing into it all lead to the same call.
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.Range.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the KeyUp event of the TextBoxRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
        private void TextBoxRange_KeyUp(object sender, KeyEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.Range.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the GotFocus event of the TextBoxRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void TextBoxRange_GotFocus(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.Range.TurnOffAutoFillIfNotEmpty);
        }
    }
}
