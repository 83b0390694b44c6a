/*
 * Models a project menu as a tree. Buttons carry a WPF ICommand, and submenus hold further items
 * in an array.
 */
using System.Windows.Input;

namespace VendorBranding
{
    public abstract class ProjectMenuItem
    {
        public string Label { get; set; }
    }

    public class ProjectMenuItemButton : ProjectMenuItem
    {
        public ICommand Command { get; set; }
    }

    public class ProjectMenuItemSubmenu : ProjectMenuItem
    {
        /// <summary>
        /// Items here can themselves be submenus, so the menu can nest to any depth.
        /// </summary>
        public ProjectMenuItem[] SubItems { get; set; }
    }
}
