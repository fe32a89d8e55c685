// Stands in for IDragSource of the GongSolutions.Wpf.DragDrop package (the members the project calls).
using System;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        void Dropped(IDropInfo dropInfo);

        void DragCancelled();

        /// <summary>
        /// Returns false when the exception is not handled, so the caller rethrows it.
        /// </summary>
        bool TryCatchOccurredException(Exception exception);
    }
}
