/*
 * Keeps a bound IList in step with the ListView's selected items for a view model. Each
 * SelectionChanged that originates at the ListView removes the deselected items from the list and
 * then appends the newly selected ones. The control's selection is never set from the list.
 */
using System.Collections;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace DorroZa.Gui.Behaviours
{
    public class MultiSelectListViewBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Set during a sync so that a nested SelectionChanged is ignored rather than handled
        /// twice.
        /// </summary>
        bool m_selectionChangedInProgress;

        public static readonly DependencyProperty SelectedListViewItemsProperty =
            DependencyProperty.Register("SelectedListViewItems", typeof(IList), typeof(MultiSelectListViewBehavior),
                new PropertyMetadata(null, OnSelectedListViewItemsChanged));

        static void OnSelectedListViewItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Has to be a non-null, writable list by the first selection change, because the handler
        /// calls Contains, Remove and Add on it directly.
        /// </summary>
        public IList SelectedListViewItems
        {
            get => (IList)GetValue(SelectedListViewItemsProperty);
            set => SetValue(SelectedListViewItemsProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }

        void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that bubble from child selectors inside items carry a different
            // OriginalSource and are skipped.
            if (m_selectionChangedInProgress ||
                e.OriginalSource != AssociatedObject)
                return;

            m_selectionChangedInProgress = true;
            try
            {
                foreach (var removedItem in e.RemovedItems)
                {
                    // Removing only items that are present means a list pre-filled differently
                    // from the control stays valid.
                    if (SelectedListViewItems.Contains(removedItem))
                    {
                        SelectedListViewItems.Remove(removedItem);
                    }
                }

                foreach (var addedItem in e.AddedItems)
                {
                    // Appends only missing items, so the list holds each selected item once.
                    if (!SelectedListViewItems.Contains(addedItem))
                    {
                        SelectedListViewItems.Add(addedItem);
                    }
                }
            }
            finally
            {
                m_selectionChangedInProgress = false;
            }
        }
    }
}
