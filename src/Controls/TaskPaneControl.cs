using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Teldetix.Controls
{
    /// <summary>
    /// Base of a panel that the host shows in a task pane: a title for the pane, overlays that
    /// cover the panel, and a visibility event.
    /// </summary>
    public abstract class TaskPaneControl : UserControl
    {
        protected TaskPaneControl()
        {
            IsVisibleChanged += TaskPaneControl_IsVisibleChanged;
        }

        public string Title { get; set; } = "Questions";

        /// <summary>
        /// Raised by SetTitle, so the host can change the caption of a pane that is already shown.
        /// </summary>
        public event Action<string> TitleChanged;

        /// <summary>
        /// Raised with true when the panel becomes visible and with false when it is hidden.
        /// </summary>
        public event Action<bool> VisibilityChanged;

        protected abstract OverlayMessageBox OverlayMessageBox { get; }

        /// <summary>
        /// True while an overlay anywhere in the panel's logical tree is visible.
        /// </summary>
        protected bool ContainsVisibleOverlay => ContainsVisibleOverlayIn(this);

        public void SetTitle(string title)
        {
            Title = title;
            TitleChanged?.Invoke(title);
        }

        private static bool ContainsVisibleOverlayIn(DependencyObject element)
        {
            return LogicalTreeHelper.GetChildren(element)
                                    .OfType<DependencyObject>()
                                    .Any(child => child is OverlayControl overlay && overlay.Visibility == Visibility.Visible
                                                  || ContainsVisibleOverlayIn(child));
        }

        private void TaskPaneControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VisibilityChanged?.Invoke((bool)e.NewValue);
        }
    }
}
