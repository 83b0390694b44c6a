/*
 * Keeps tab items in the order they had when the control first loaded. That order is recorded once
 * on Loaded, and each later change to the items view rebuilds the collection sorted by the
 * recorded positions, with items not seen at load time placed after the known ones.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;

namespace DorroZa.Gui.Controls
{
    public class DockedTabControl : TabControl
    {
        #region Implementation

        private readonly IDictionary<object, int> m_tabItemOrders = new Dictionary<object, int>();
        private bool m_reorderingTabs;

        public DockedTabControl()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the snapshot happen once, even if the control is loaded again.
            Loaded -= OnLoaded;

            var numberOfItems = Items.Count;
            
            for (var index = 0; index < numberOfItems; index++)
            {
                m_tabItemOrders.Add(Items[index], index);
            }

            var collectionView = CollectionViewSource.GetDefaultView(Items);
            collectionView.CollectionChanged += (object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs) =>
            {
                // ReOrderTabs clears and refills Items, which raises this event again, and the
                // flag makes those nested notifications do nothing.
                if (!m_reorderingTabs)
                {
                    m_reorderingTabs = true;
                    try
                    {
                        ReOrderTabs();
                    }
                    finally
                    {
                        m_reorderingTabs = false;
                    }
                }
            };
        }
        private void ReOrderTabs()
        {
            var sortedList = new Dictionary<object, int>();
            foreach (var item in Items)
            {
                int order;
                // Items not recorded at load get int.MaxValue. For example, with recorded A=0,
                // B=1, C=2 and current order A, C, B, the rebuilt order is A, B, C.
                sortedList.Add(item, (m_tabItemOrders.TryGetValue(item, out order) ? order : int.MaxValue));
            }

            Items.Clear();

            var index = 0;
            foreach (var kvp in sortedList.OrderBy(kvp => kvp.Value))
            {
                Items.Insert(index++, kvp.Key);
            }
        }

        #endregion
    }
}
