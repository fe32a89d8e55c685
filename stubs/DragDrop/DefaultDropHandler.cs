// Stands in for the default drop handler of the GongSolutions.Wpf.DragDrop package (moves items between lists).
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// Allows a move when the dragged item comes from a list of this application and the
        /// target list can take items.
        /// </summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null
                && dropInfo.DragInfo?.SourceCollection is IList
                && dropInfo.TargetCollection is IList target
                && !target.IsReadOnly
                && !target.IsFixedSize)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
                dropInfo.DropTargetAdorner = null;
            }
        }

        /// <summary>
        /// Removes the item from its source list and inserts it at InsertIndex, which counts the
        /// item's old place when both lists are the same.
        /// </summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            var source = (IList)dropInfo.DragInfo.SourceCollection;
            var target = (IList)dropInfo.TargetCollection;
            var item = dropInfo.Data;
            var insertIndex = dropInfo.InsertIndex;

            var oldIndex = source.IndexOf(item);
            if (oldIndex >= 0)
            {
                if (source == target && oldIndex < insertIndex)
                {
                    insertIndex--;
                }

                source.RemoveAt(oldIndex);
            }

            target.Insert(insertIndex, item);
        }
    }
}
