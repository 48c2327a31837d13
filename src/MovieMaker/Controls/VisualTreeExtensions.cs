using System.Windows;
using System.Windows.Media;

namespace MovieMaker.Controls
{
    /// <summary>
    /// Look-ups in the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Walks the visual tree below parent depth first and returns the first T whose Name is
        /// name, else null.
        /// </summary>
        public static T GetChildrenFindName<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                {
                    return element;
                }

                T found = child.GetChildrenFindName<T>(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
