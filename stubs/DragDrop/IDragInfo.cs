// Stands in for IDragInfo and DragInfo of the GongSolutions.Wpf.DragDrop package, with OriginalSource added.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Records a mouse press on an items control for a drag: its position, the source collection
    /// (ItemsSource, else Items) and, if the press fell inside an item container, that container,
    /// index and item; otherwise SourceIndex stays -1.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// What is dragged; set by IDragSource.StartDrag.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// The allowed effects; set by IDragSource.StartDrag. None cancels the drag.
        /// </summary>
        DragDropEffects Effects { get; set; }

        Point DragStartPosition { get; }

        ItemsControl VisualSource { get; }

        UIElement VisualSourceItem { get; }

        IEnumerable SourceCollection { get; }

        int SourceIndex { get; }

        object SourceItem { get; }

        /// <summary>
        /// The element the mouse was pressed on.
        /// </summary>
        DependencyObject OriginalSource { get; }
    }

    public class DragInfo : IDragInfo
    {
        public DragInfo(ItemsControl visualSource, MouseButtonEventArgs e)
        {
            VisualSource = visualSource;
            OriginalSource = e.OriginalSource as DependencyObject;
            DragStartPosition = e.GetPosition(visualSource);
            SourceCollection = visualSource.ItemsSource ?? visualSource.Items;
            SourceIndex = -1;

            var visual = OriginalSource?.GetVisual();
            if (visual != null && visualSource.ContainerFromElement(visual) is UIElement container)
            {
                VisualSourceItem = container;
                SourceIndex = visualSource.ItemContainerGenerator.IndexFromContainer(container);
                SourceItem = visualSource.ItemContainerGenerator.ItemFromContainer(container);
            }
        }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public Point DragStartPosition { get; }

        public ItemsControl VisualSource { get; }

        public UIElement VisualSourceItem { get; }

        public IEnumerable SourceCollection { get; }

        public int SourceIndex { get; }

        public object SourceItem { get; }

        public DependencyObject OriginalSource { get; }
    }
}
