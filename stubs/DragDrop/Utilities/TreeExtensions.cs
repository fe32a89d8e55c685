// Stands in for the visual-tree helpers of the GongSolutions.Wpf.DragDrop package's Utilities namespace.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TreeExtensions
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T. Content elements (such as a Run)
        /// and popup roots, which have no visual parent, continue through their logical parent.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element)
            where T : class
        {
            while (element != null)
            {
                if (element is T found)
                {
                    return found;
                }

                element = GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// The element itself when it is a Visual, otherwise its nearest Visual ancestor.
        /// </summary>
        public static Visual GetVisual(this DependencyObject element)
        {
            return element.GetVisualAncestor<Visual>();
        }

        public static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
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
