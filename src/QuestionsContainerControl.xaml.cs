namespace Teldetix.Ntable.MainWizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using GongSolutions.Wpf.DragDrop;

    using Teldetix.Wpf;

    /// <summary>
    /// Interaction logic for QuestionsContainerControl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry", Justification = "MSBUILD:")]
    [SuppressMessage("ReSharper", "OperatorIsCanBeUsed", Justification = "MSBUILD:")]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException", Justification = "MSBUILD:")]
    [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global", Justification = "MSBUILD:")]
    internal partial class QuestionsContainerControl : UserControl, IDragSource, IDropTarget
    {
        /// <summary>
        /// The right indent changed
        /// </summary>
        public event Action<double> RightIndentChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionsContainerControl"/> class.
        /// </summary>
        public QuestionsContainerControl()
        {
            this.InitializeComponent();
            // The container's RepositionRequest is moved from the old DataContext to the new one,
            // so a previous model cannot keep scrolling this control.
            this.DataContextChanged += (sender, e) =>
                {
                    var container = e.OldValue as QuestionsContainer;
                    if (container != null)
                    {
                        container.RepositionRequest -= this.ScrollToCurrent;
                    }

                    if (e.NewValue != null)
                    {
                        // Subscribing through Model casts the new value, so a non-null DataContext
                        // that is not a QuestionsContainer throws here.
                        this.Model.RepositionRequest += this.ScrollToCurrent;
                    }
                };
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        private QuestionsContainer Model
        {
            get { return (QuestionsContainer) this.DataContext; }
        }

        /// <summary>
        /// On the current question reposition request.
        /// </summary>
        private void ScrollToCurrent()
        {
            AddIn.ExecIfPossibleSafeNoMessages(delegate
                {
                    int index = this.Model.CurrentIndex;
                    // A negative CurrentIndex means there is nothing to scroll to.
                    if (index >= 0)
                    {
                        // Layout is brought up to date first so that item containers exist and
                        // their positions are current before they are measured.
                        this.ItemsControl.UpdateLayout();
                        var container =
                            (UIElement)this.ItemsControl.ItemContainerGenerator.ContainerFromIndex(Math.Max(index - 1, 0));
                        if (container != null)
                        {
                            // The position is measured relative to Grid, which is taken to be the
                            // scrolled content, so Y can be used directly as the vertical offset.
                            var top = container.TranslatePoint(new Point(0, 0), this.Grid).Y;
                            this.ScrollViewer.UpdateLayout();
                            this.ScrollViewer.ScrollToVerticalOffset(top);
                        }
                    }
                });
        }

        /// <summary>
        /// Fix wheel scrolling behavior
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void QuestionsContainerControl_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                delegate
                    {
                        var directlyOver = Mouse.DirectlyOver as DependencyObject;
                        if (directlyOver != null)
                        {
                            // Wheel events over an AdditionInfoComboBox, a scroll bar or a popup
                            // are left alone so those controls handle their own scrolling.
                            var comboBoxEditable = directlyOver.FindParent<AdditionInfoComboBox>();
                            if (comboBoxEditable != null)
                            {
                                return;
                            }

                            var scrollBar = directlyOver.FindParent<ScrollBar>();
                            if (scrollBar != null)
                            {
                                return;
                            }

                            var popup = directlyOver.FindParent<Popup>();
                            if (popup != null)
                            {
                                return;
                            }

                            var textBox = directlyOver.FindParent<TextBox>();
                            // A focused text box or list box keeps the wheel only while its own
                            // scroll bar is visible; otherwise the outer view scrolls.
                            if (textBox != null && textBox.IsKeyboardFocusWithin)
                            {
                                var textBoxScrollBar = textBox.FindVisualChild<ScrollBar>();
                                if (textBoxScrollBar != null && textBoxScrollBar.IsVisible)
                                {
                                    return;
                                }
                            }

                            var listBox = directlyOver.FindParent<ListBox>();
                            if (listBox != null && listBox.IsKeyboardFocusWithin)
                            {
                                var listBoxScrollBar = listBox.FindVisualChild<ScrollBar>();
                                if (listBoxScrollBar != null && listBoxScrollBar.IsVisible)
                                {
                                    return;
                                }
                            }
                        }

                        if (!e.Handled)
                        {
                            // The original event is marked handled and a copy is raised on Grid,
                            // so the wheel scrolls the outer view rather than being swallowed by
                            // an inner control.
                            e.Handled = true;
                            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                                               {
                                                   RoutedEvent = MouseWheelEvent,
                                                   Source = sender
                                               };

                            this.Grid?.RaiseEvent(eventArg);
                        }
                    });
        }

        /// <summary>
        /// Handles the ScrollChanged event of the ScrollViewer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.ScrollChangedEventArgs"/> instance containing the event data.</param>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // inform container of right indent changed
            var leftIndent = this.ItemsControl.TranslatePoint(new Point(0, 0), this).X;
            // The right margin is the control width minus the items' width and left offset. For
            // example, 500 - 460 - 10 gives 30, the width a visible vertical scroll bar would
            // take.
            var rightIndent = this.ActualWidth - this.ItemsControl.ActualWidth - leftIndent;
            this.RightIndentChanged?.Invoke(rightIndent);
        }

        /// <summary>
        /// Called when a drag should be started.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public void StartDrag(IDragInfo dragInfo)
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.StartDrag(dragInfo);
        }

        /// <summary>
        /// Called when a drag can be started.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            var from = dragInfo.OriginalSource;
            // A drag that starts inside an expanded question's content part is refused, so text
            // selection and editing there don't start a reorder.
            var contentPart = from == null
                                  ? null
                                  : from.FindParent<ContentControl>(QuestionControl.NameOfContentPart);
            if (contentPart != null)
            {
                return false;
            }

            return GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.CanStartDrag(dragInfo);
        }

        /// <summary>
        /// Called when the drag/drop operation is completed.
        /// </summary>
        /// <param name="dropInfo">The drop info.</param>
        public void Dropped(IDropInfo dropInfo)
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.Dropped(dropInfo);
        }

        /// <summary>
        /// Called when the drag operation has been canceled.
        /// </summary>
        public void DragCancelled()
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.DragCancelled();
        }

        /// <summary>
        /// Tries the catch occurred exception. If this handler can't catch the exception, the return value is 
        /// false and the SourceHandler or TargetHandler will try to catch the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>true if the handler catched the exception successfully; otherwise false.</returns>
        public bool TryCatchOccurredException(Exception exception)
        {
            return GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.TryCatchOccurredException(exception);
        }

        /// <summary>
        /// Defines a method that should be called whenever a object is dragged over
        ///             an item's target area.
        /// </summary>
        /// <param name="dropInfo">The drop info.</param>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);

            var source = dropInfo.DragInfo.SourceIndex;
            var target = dropInfo.InsertIndex;
            // Dropping an item just before or just after itself would not change the order, so no
            // effect or adorner is shown. For example, source 2 with insert index 2 or 3.
            if (source == target || source == target - 1)
            {
                dropInfo.Effects = DragDropEffects.None;
                dropInfo.DropTargetAdorner = null;
            }

            Teldetix.ContractLinq.AssumeNotNull(dropInfo);
        }

        /// <summary>
        /// Defines a method that should be called whenever an object is dropped on
        ///             an item's target area.
        /// </summary>
        /// <param name="dropInfo">The drop info created by the DragDrop API.</param>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.Drop(dropInfo);
        }
    }
}
