using System.Windows;
using System.Windows.Controls;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// The question's formula rows and, under them, the percent-of-row dialog while it is open.
    /// </summary>
    internal partial class FormulasControl : UserControl
    {
        public FormulasControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers throw if the DataContext is not a Formulas.
        /// </summary>
        private Formulas Model => (Formulas)DataContext;

        private void ButtonPartInPercent_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   if ((sender as FrameworkElement)?.DataContext is FormulaItem item)
                                                   {
                                                       Model.ShowPartInPercent(item);
                                                   }
                                               });
        }
    }
}
