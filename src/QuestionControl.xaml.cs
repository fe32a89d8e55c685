namespace Teldetix.Ntable.MainWizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for QuestionControl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry", Justification = "MSBUILD:")]
    internal partial class QuestionControl : System.Windows.Controls.Expander
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionControl" /> class.
        /// </summary>
        public QuestionControl()
        {
            // The LayoutUpdated handler wired in XAML runs once after the first layout, then
            // unhooks itself.
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the LayoutUpdated event of the ComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ComboBox_LayoutUpdated(object sender, EventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(delegate
                 {
                     // LayoutUpdated fires on every layout pass, so the handler is detached first
                     // to make this a one-shot check.
                     this.ComboBox.LayoutUpdated -= this.ComboBox_LayoutUpdated;
                     if (this.Question != null && this.Question.ShowQuestionTypeDropDownOnLoad)
                     {
                         // The flag is cleared before the drop-down opens, so the drop-down shows
                         // at most once per question.
                         this.Question.ShowQuestionTypeDropDownOnLoad = false;
                         EventHandler comboBox_DropDownOpened = null;
                         // The handler is declared as null first so the lambda can refer to itself
                         // and unhook itself. It focuses the combo only on the first opening.
                         comboBox_DropDownOpened = (sender1, e1) =>
                             AddIn.ExecIfPossibleSafeNoMessages(delegate
                                                                    {
                                                                        this.ComboBox.DropDownOpened -= comboBox_DropDownOpened;
                                                                        this.ComboBox.Focus();
                                                                    });
                         this.ComboBox.DropDownOpened += comboBox_DropDownOpened;
                         // The DropDownOpened handler is attached before the drop-down is opened,
                         // so it catches this opening.
                         this.ComboBox.IsDropDownOpen = true;
                     }
                 });
        }

        /// <summary>
        /// This name must match the content part in the XAML. CanStartDrag looks it up to block
        /// drags that start inside an expanded question.
        /// </summary>
        public static string NameOfContentPart
        {
            get { return "ContentOfExpander"; }
        }

        /// <summary>
        /// Gets the question.
        /// </summary>
        public Question Question
        {
            get { return this.DataContext as Question; }
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the ComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This assumes the DataContext is a Question. Question uses "as", so any other type
            // gives null and throws here, inside the wrapper.
            AddIn.ExecIfPossibleSafeNoMessages(this.Question.QuestionType.TurnOffAutoFillIfNotEmpty);
        }

        /// <summary>
        /// Handles the Collapsed event of the Expander control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Collapsing the expander calls Approve on the question.
            AddIn.ExecIfPossibleSafeNoMessages(this.Question.Approve);
        }

        /// <summary>
        /// Handles the Click event of the ButtonAdditionInfoPlus control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonAdditionInfoPlus_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as AdditionInfoItem)?.AddNewItemAfterThis();
                    });
        }

        /// <summary>
        /// Handles the Click event of the ButtonAdditionInfoTrash control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonAdditionInfoTrash_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        ((sender as FrameworkElement)?.DataContext as AdditionInfoItem)?.Remove();
                    });
        }
    }
}
