/*
 * A ListBox that exposes its selection as a string array dependency property. Selection changes
 * write a new array into the property, and setting the property replaces the selection. Two flags
 * keep each direction from triggering the other.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Teldetix.Ntable.MainWizard
{
    class ListBoxSelectedBindable : ListBox
    {
        /// <summary>
        /// BindsTwoWayByDefault means a binding writes back to its source without an explicit
        /// TwoWay mode.
        /// </summary>
        private static readonly DependencyProperty BindableSelectedItemsProperty =
            DependencyProperty.Register(
                "BindableSelectedItems", typeof (string[]), typeof (ListBoxSelectedBindable),
                new FrameworkPropertyMetadata{BindsTwoWayByDefault = true});

        public ListBoxSelectedBindable()
        {
            SelectionChanged += ListBoxSelectedBindable_SelectionChanged;
        }

        bool _flag_SelectionChanged;
        bool _flag_OnPropertyChanged;

        void ListBoxSelectedBindable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_flag_SelectionChanged) return;
            _flag_OnPropertyChanged = true;
            try
            {
                // SetCurrentValue changes the value without replacing an existing binding. Every
                // selected item must be a string, or the cast throws.
                SetCurrentValue(BindableSelectedItemsProperty, SelectedItems.Cast<string>().ToArray());                
            }
            finally
            {
                _flag_OnPropertyChanged = false;
            }
        }

        public string[] BindableSelectedItems
        {
            get { return (string[])GetValue(BindableSelectedItemsProperty); }
            set { SetValue(BindableSelectedItemsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The selection is replaced by the bound items; a null array leaves it as it is.
            if (e.Property == BindableSelectedItemsProperty && !_flag_OnPropertyChanged && BindableSelectedItems != null)
            {
                // Clear and each Add raise SelectionChanged; this flag stops those events from
                // writing partial arrays back into the property.
                _flag_SelectionChanged = true;
                try
                {
                    SelectedItems.Clear();
                    foreach (string item in BindableSelectedItems)
                    {
                        SelectedItems.Add(item);
                    }
                }
                finally
                {
                    _flag_SelectionChanged = false;
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
