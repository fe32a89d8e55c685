// Stands in for the drop target adorners of the GongSolutions.Wpf.DragDrop package (the insertion line only).
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    /// <summary>
    /// Types named by IDropInfo.DropTargetAdorner derive from this and take the adorned element
    /// as their only constructor argument.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        private static readonly Pen _pen = CreatePen();

        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// A line above the item at InsertIndex, or below the last item when InsertIndex is past
        /// the end.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var itemsControl = DropInfo?.VisualTarget;
            if (itemsControl == null || itemsControl.Items.Count == 0)
            {
                return;
            }

            var index = Math.Min(DropInfo.InsertIndex, itemsControl.Items.Count - 1);
            if (!(itemsControl.ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement container))
            {
                return;
            }

            var y = DropInfo.InsertIndex < itemsControl.Items.Count ? 0 : container.ActualHeight;
            var left = container.TranslatePoint(new Point(0, y), AdornedElement);
            var right = container.TranslatePoint(new Point(container.ActualWidth, y), AdornedElement);
            drawingContext.DrawLine(_pen, left, right);
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Gray, 2);
            pen.Freeze();
            return pen;
        }
    }
}
