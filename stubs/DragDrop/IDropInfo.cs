// Stands in for IDropInfo and DropInfo of the GongSolutions.Wpf.DragDrop package (vertical item lists only).
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        IDragInfo DragInfo { get; }

        ItemsControl VisualTarget { get; }

        UIElement VisualTargetItem { get; }

        IEnumerable TargetCollection { get; }

        object TargetItem { get; }

        /// <summary>
        /// The index in the target list, counted before the dragged item is removed, at which
        /// the data would be inserted: the hovered item's index in its upper half, the next
        /// index in its lower half, and the item count past the last item.
        /// </summary>
        int InsertIndex { get; }

        DragDropKeyStates KeyStates { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>
        /// A DropTargetAdorner type (see DropTargetAdorners); null shows none.
        /// </summary>
        Type DropTargetAdorner { get; set; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(ItemsControl visualTarget, DragEventArgs e, IDragInfo dragInfo)
        {
            DragInfo = dragInfo;
            Data = dragInfo?.Data;
            VisualTarget = visualTarget;
            TargetCollection = visualTarget.ItemsSource ?? visualTarget.Items;
            KeyStates = e.KeyStates;
            InsertIndex = visualTarget.Items.Count;

            var visual = (e.OriginalSource as DependencyObject)?.GetVisual();
            if (visual != null && visualTarget.ContainerFromElement(visual) is FrameworkElement container)
            {
                VisualTargetItem = container;
                TargetItem = visualTarget.ItemContainerGenerator.ItemFromContainer(container);
                var index = visualTarget.ItemContainerGenerator.IndexFromContainer(container);
                InsertIndex = e.GetPosition(container).Y > container.ActualHeight / 2 ? index + 1 : index;
            }
        }

        public object Data { get; }

        public IDragInfo DragInfo { get; }

        public ItemsControl VisualTarget { get; }

        public UIElement VisualTargetItem { get; }

        public IEnumerable TargetCollection { get; }

        public object TargetItem { get; }

        public int InsertIndex { get; }

        public DragDropKeyStates KeyStates { get; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
