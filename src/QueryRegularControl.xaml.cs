namespace Teldetix.Ntable.MainWizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for QueryRegularControl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry", Justification = "MSBUILD:")]
    internal partial class QueryRegularControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryRegularControl" /> class.
        /// </summary>
        public QueryRegularControl()
        {
            // The handlers in this control cast the DataContext to Query_Regular.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        private Query_Regular Query
        {
            // This is a hard cast, so a DataContext of another type throws here.
            get { return (Query_Regular) this.DataContext; }
        }

        /// <summary>
        /// Handles the GotFocus event of the ComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focusing the column combo is treated the same as editing the range box, through
            // TurnOffAutoFillIfNotEmpty on that field.
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.Column.TurnOffAutoFillIfNotEmpty);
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
        /// Handles the PreviewMouseDown event of the TextBoxRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void TextBoxRange_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse, key and focus events all lead to the same call, so each way of entering the
            // range box is covered.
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
        private void TextBoxRange_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(this.Query.Range.TurnOffAutoFillIfNotEmpty);
        }
    }
}
