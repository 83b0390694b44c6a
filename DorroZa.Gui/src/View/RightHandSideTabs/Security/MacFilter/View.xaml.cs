using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DorroZa.Gui.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.MacFilter
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : ValidatingUserControl
    {
        public View()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // This covers a DataContext that is already present before the handler above is
            // attached.
            BindToDataContext();
        }

        #region DataContext
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BindToDataContext();
        }

        /// <summary>
        /// The result is null when there is no DataContext or it has no public SelectedItem, and
        /// selection changes are then not passed on.
        /// </summary>
        private void BindToDataContext()
        {
            // Retrieve the VM selecteditm proeprty, so the View can update it.
            m_selectedItemProperty = this.DataContext?.GetType().GetProperty("SelectedItem");
        }
        #endregion

        #region Events
        /// <summary>
        /// The outer list and both inner lists share this handler. Only one selector owns the
        /// selection at a time.
        /// </summary>
        private void OnSelectionChanged(object sender_, SelectionChangedEventArgs e)
        {
            if (!(sender_ is Selector sender)) return;
            var selectionChanged = false;
            var newSelectedItem = (object)null;

            if (e.RemovedItems.Count > 0)
            {
                // Removing the tracked item clears it, unless an add below replaces it.
                if (m_selectedItem == e.RemovedItems[0])
                {
                    selectionChanged = true;
                }
            }
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] != m_selectedItem)
                {
                    // Clearing the old owner re-enters this handler, so null is emitted once
                    // before the new item.
                    if (m_selectedItemOwner != null && m_selectedItemOwner != sender)
                        m_selectedItemOwner.SelectedItem = null;

                    newSelectedItem = e.AddedItems[0];
                    selectionChanged = true;
                }
            }
            if (selectionChanged)
            {
                m_selectedItemOwner = sender;
                m_selectedItem = newSelectedItem;
                EmitSelectionChanged();
            }
        }

        /// <summary>
        /// Sends an update to the DataContext.SelectedItem property (if one exists).
        /// </summary>
        private void EmitSelectionChanged()
        {
            m_selectedItemProperty?.SetValue(DataContext, m_selectedItem, null);
        }

        private void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The exact type check also excludes subclasses of ListBoxItem.
            if (sender.GetType() != typeof(ListBoxItem)) return;
            ListBoxItem item = (ListBoxItem)sender;
            // Focusing any control inside an item selects that item, so the outer list follows
            // keyboard focus.
            item.IsSelected = true;
        }
        #endregion

        #region fields
        /// <summary>
        /// Optional SelectedItem property info, which can be applied to a DataContext.
        /// </summary>
        private PropertyInfo m_selectedItemProperty;

        /// <summary>
        /// Tracks the current selector who owns the selection
        /// </summary>
        private Selector m_selectedItemOwner;
        /// <summary>
        /// Tracks the current selected item between selectors.
        /// </summary>
        private object m_selectedItem;
        #endregion
    }
}
