using System;
using System.Windows;
using System.Windows.Controls;
using Teldetix.Controls;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// Covers the panel while the raw data has no "Valid?" column. OK asks for the column to be
    /// created; the owner hides the box once it exists.
    /// </summary>
    internal class NoValidColumnMessageBox : OverlayControl
    {
        public NoValidColumnMessageBox()
        {
            var text = new TextBlock
                       {
                           Text = "There is no Valid? column in the Rawdata worksheet. Questions count only the respondents it marks as valid."
                                  + Environment.NewLine + Environment.NewLine
                                  + "Press OK to add a Valid? column that marks every respondent as valid.",
                           TextWrapping = TextWrapping.Wrap
                       };
            var okButton = new Button
                           {
                               Content = "OK",
                               MinWidth = 75,
                               HorizontalAlignment = HorizontalAlignment.Right,
                               Margin = new Thickness(0, 12, 0, 0)
                           };
            okButton.Click += OkButton_Click;
            Content = CreateBox(new StackPanel { Children = { text, okButton } });
        }

        public event Action OkPressed;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkPressed?.Invoke();
        }
    }
}
