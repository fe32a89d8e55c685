#nullable enable

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Teldetix.Wpf
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T. Content elements (such as a Run)
        /// and popup contents, which have no visual parent, continue through their logical parent.
        /// </summary>
        public static T? FindParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            for (DependencyObject? element = child; element != null; element = GetParent(element))
            {
                if (element is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// As FindParent&lt;T&gt;(), for the nearest T whose Name is name.
        /// </summary>
        public static T? FindParent<T>(this DependencyObject child, string name)
            where T : FrameworkElement
        {
            for (DependencyObject? element = child; element != null; element = GetParent(element))
            {
                if (element is T found && found.Name == name)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The first visual descendant of type T, searched depth first.
        /// </summary>
        public static T? FindVisualChild<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            if (!(parent is Visual || parent is Visual3D))
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? child.FindVisualChild<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static DependencyObject? GetParent(DependencyObject element)
        {
            DependencyObject? parent = null;
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            else if (element is ContentElement contentElement)
            {
                parent = ContentOperations.GetParent(contentElement);
            }

            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
