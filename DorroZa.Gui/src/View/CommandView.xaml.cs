/*
 * Loads the command view from XAML, then inserts the vendor's project menu entries into the
 * project drop-down, building nested submenus recursively through CreateMenuItem. When the ICMP
 * end address box gets focus, its caret moves to the end of its text.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using VendorBranding;
using MenuItem = System.Windows.Controls.MenuItem;

namespace DorroZa.Gui.View
{
    public partial class CommandView
    {
        public CommandView()
        {
            InitializeComponent();
            AddProjectMenuExtensions();
        }

        private void AddProjectMenuExtensions()
        {
            var vendor = ServiceLocator.Current.GetInstance<IVendor>();
            // With no extensions or no project menu extensions, the drop-down keeps only its XAML
            // items.
            if (vendor.Extensions?.ProjectMenuExtensions == null)
                return;

            var insertAt = ProjectMenuDropDown.Items.IndexOf(VendorExtensionItem);
            var menuItems = vendor.Extensions.ProjectMenuExtensions.MenuItems.Select(CreateMenuItem);
            foreach (var menuItem in menuItems)
            {
                // The post-increment keeps the extensions in their order and puts all of them
                // before VendorExtensionItem: if it sits at index 3, two extensions land at 3 and
                // 4, and it moves to 5.
                ProjectMenuDropDown.Items.Insert(insertAt++, menuItem);
            }
        }

        private MenuItem CreateMenuItem(ProjectMenuItem menuItem)
        {
            // AccessText lets an underscore in the label mark the item's access key.
            var item = new MenuItem
            {
                Header = new AccessText
                {
                    Text = menuItem.Label,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };

            // Items that are neither buttons nor submenus get only their label.
            if (menuItem is ProjectMenuItemButton)
            {
                item.Command = ((ProjectMenuItemButton) menuItem).Command;
            }
            else if (menuItem is ProjectMenuItemSubmenu)
            {
                foreach (var subMenuItem in ((ProjectMenuItemSubmenu) menuItem).SubItems)
                {
                    item.Items.Add(CreateMenuItem(subMenuItem));
                }
            }

            return item;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in XAML")]
        private void OnIcmpEndAddressGotFocus(object sender, RoutedEventArgs e)
        {
            IcmpEndAddressTextBox.CaretIndex = IcmpEndAddressTextBox.Text.Length;
        }
    }
}
