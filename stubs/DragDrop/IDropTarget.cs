// Stands in for IDropTarget of the GongSolutions.Wpf.DragDrop package (the members the project calls).
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>
        /// Sets dropInfo.Effects (None refuses the drop) and dropInfo.DropTargetAdorner.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
