/*
 * Dialog whose buttons and hyperlink each call one method on the PartInPercent model set through
 * Model, each call run through AddIn.ExecIfPossibleSafeNoMessages.
 */
using System.Windows;
using Teldetix.Controls;

namespace Teldetix.Ntable.MainWizard
{
    internal partial class PartInPercentDialog
    {
        public PartInPercentDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Model is the DataContext itself, so assigning it rebinds the whole dialog, and reading
        /// it before assignment gives whatever DataContext holds.
        /// </summary>
        public PartInPercent Model
        {
            get { return (PartInPercent)DataContext; }
            set { DataContext = value; }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Model.Apply);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Model.Cancel);
        }

        private void ButtonCopyRowNumber_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Model.CopyRowNumberFromExcel);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(Model.JumpToTable);
        }
    }
}
