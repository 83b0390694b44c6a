using System.Windows;
using System.Windows.Media;

namespace DorroZa.Gui
{
    /// <summary>
    /// Searches the visual tree for an element of a given type.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Depth first below parent, parent itself excluded; null when no descendant is a T.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of child that is a T, child itself excluded; null when there is
        /// none.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
