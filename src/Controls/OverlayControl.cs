using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Teldetix.Controls
{
    /// <summary>
    /// A layer that covers the panel with a pale backdrop and takes the mouse while visible. Put it
    /// last in the panel's root grid, spanning every row.
    /// </summary>
    public class OverlayControl : UserControl
    {
        private static readonly Brush _backdrop = CreateBackdrop();

        public OverlayControl()
        {
            Background = _backdrop;
        }

        /// <summary>
        /// The framed box in the middle of the overlay that holds its text and buttons.
        /// </summary>
        protected static Border CreateBox(UIElement child)
        {
            return new Border
                   {
                       Background = SystemColors.WindowBrush,
                       BorderBrush = SystemColors.ActiveBorderBrush,
                       BorderThickness = new Thickness(1),
                       Padding = new Thickness(12),
                       Margin = new Thickness(16),
                       MaxWidth = 420,
                       HorizontalAlignment = HorizontalAlignment.Center,
                       VerticalAlignment = VerticalAlignment.Center,
                       Child = child
                   };
        }

        private static Brush CreateBackdrop()
        {
            var brush = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF));
            brush.Freeze();
            return brush;
        }
    }
}
