// Stands in for the static DragDrop class of the GongSolutions.Wpf.DragDrop package: the attached
// properties, the default handlers and the mouse and drag events that drive them.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormatName = "GongSolutions.Wpf.DragDrop";

        /// <summary>
        /// Set on mouse down over an item of a drag source, cleared on mouse up and when the drag
        /// ends.
        /// </summary>
        private static DragInfo _dragInfo;

        private static bool _dragInProgress;

        private static DropTargetAdorner _dropTargetAdorner;

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                                                new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                                                new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static IDragSource DefaultDragHandler { get; } = new DefaultDragHandler();

        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This stub wires up items controls only and ignores other elements, unlike the
            // library, which also lets other UI elements be drag sources.
            if (!(d is ItemsControl itemsControl))
            {
                return;
            }

            itemsControl.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            itemsControl.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            itemsControl.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                itemsControl.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                itemsControl.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other elements are ignored here too, while the library can make any UI element a
            // drop target.
            if (!(d is ItemsControl itemsControl))
            {
                return;
            }

            itemsControl.PreviewDragEnter -= DropTarget_PreviewDragOver;
            itemsControl.PreviewDragOver -= DropTarget_PreviewDragOver;
            itemsControl.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            itemsControl.PreviewDrop -= DropTarget_PreviewDrop;
            itemsControl.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewDragEnter += DropTarget_PreviewDragOver;
                itemsControl.PreviewDragOver += DropTarget_PreviewDragOver;
                itemsControl.PreviewDragLeave += DropTarget_PreviewDragLeave;
                itemsControl.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static IDragSource DragHandlerOf(UIElement element)
        {
            return GetDragHandler(element) ?? DefaultDragHandler;
        }

        private static IDropTarget DropHandlerOf(UIElement element)
        {
            return GetDropHandler(element) ?? DefaultDropHandler;
        }

        /// <summary>
        /// Presses on controls that use the mouse themselves and double clicks start no drag.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            var source = e.OriginalSource as DependencyObject;
            if (e.ClickCount != 1 || source == null
                || source.GetVisualAncestor<TextBoxBase>() != null
                || source.GetVisualAncestor<ComboBox>() != null
                || source.GetVisualAncestor<RangeBase>() != null
                || source.GetVisualAncestor<PasswordBox>() != null)
            {
                return;
            }

            var dragInfo = new DragInfo((ItemsControl)sender, e);
            if (dragInfo.SourceItem != null)
            {
                _dragInfo = dragInfo;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var dragInfo = _dragInfo;
            if (dragInfo == null || _dragInProgress || dragInfo.VisualSource != sender)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragInfo = null;
                return;
            }

            var position = e.GetPosition(dragInfo.VisualSource);
            if (Math.Abs(position.X - dragInfo.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - dragInfo.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var handler = DragHandlerOf(dragInfo.VisualSource);
            try
            {
                if (!handler.CanStartDrag(dragInfo))
                {
                    return;
                }

                handler.StartDrag(dragInfo);
                if (dragInfo.Effects == DragDropEffects.None || dragInfo.Data == null)
                {
                    return;
                }

                _dragInProgress = true;
                var data = new DataObject(DataFormatName, dragInfo.Data);
                var result = System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, data, dragInfo.Effects);
                if (result == DragDropEffects.None)
                {
                    handler.DragCancelled();
                }
            }
            catch (Exception exception)
            {
                if (!handler.TryCatchOccurredException(exception))
                {
                    throw;
                }
            }
            finally
            {
                _dragInProgress = false;
                _dragInfo = null;
                RemoveDropTargetAdorner();
            }
        }

        /// <summary>
        /// Handles DragEnter and DragOver: asks the drop handler and shows its adorner. Drags
        /// that did not start in a drag source of this application are left to the elements
        /// under the mouse.
        /// </summary>
        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            // A drag that starts outside this application never reaches a drop handler in this
            // stub. The library passes such drags to the handler without drag info, so external
            // data can be dropped.
            if (!_dragInProgress)
            {
                return;
            }

            var dropInfo = new DropInfo((ItemsControl)sender, e, _dragInfo);
            DropHandlerOf(dropInfo.VisualTarget).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
            UpdateDropTargetAdorner(dropInfo);
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveDropTargetAdorner();
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveDropTargetAdorner();
            // An outside drag is never dropped here, while the library hands it to the drop
            // handler.
            if (!_dragInProgress)
            {
                return;
            }

            var dropInfo = new DropInfo((ItemsControl)sender, e, _dragInfo);
            var dropHandler = DropHandlerOf(dropInfo.VisualTarget);
            dropHandler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                dropHandler.Drop(dropInfo);
                DragHandlerOf(dropInfo.DragInfo.VisualSource).Dropped(dropInfo);
            }

            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void UpdateDropTargetAdorner(IDropInfo dropInfo)
        {
            if (dropInfo.DropTargetAdorner == null)
            {
                RemoveDropTargetAdorner();
                return;
            }

            if (_dropTargetAdorner == null
                || _dropTargetAdorner.GetType() != dropInfo.DropTargetAdorner
                || _dropTargetAdorner.AdornedElement != dropInfo.VisualTarget)
            {
                RemoveDropTargetAdorner();
                var layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                if (layer == null)
                {
                    return;
                }

                _dropTargetAdorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, dropInfo.VisualTarget);
                layer.Add(_dropTargetAdorner);
            }

            _dropTargetAdorner.DropInfo = dropInfo;
            _dropTargetAdorner.InvalidateVisual();
        }

        private static void RemoveDropTargetAdorner()
        {
            if (_dropTargetAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(_dropTargetAdorner.AdornedElement)?.Remove(_dropTargetAdorner);
                _dropTargetAdorner = null;
            }
        }
    }
}
