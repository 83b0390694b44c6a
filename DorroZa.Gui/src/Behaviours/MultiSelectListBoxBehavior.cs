/*
 * Mirrors the ListBox's selection into a bound IList so that a view model can see all selected
 * items. On each SelectionChanged raised by the ListBox itself, deselected items are removed from
 * that list and newly selected ones are added. The list is only written here and is never read
 * back into the control.
 */
using System.Collections;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace DorroZa.Gui.Behaviours
{
    public class MultiSelectListBoxBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Guard that makes a SelectionChanged raised during the sync, for example by a change the
        /// list triggers, return at once.
        /// </summary>
        bool m_selectionChangedInProgress;

        public static readonly DependencyProperty SelectedListBoxItemsProperty =
            DependencyProperty.Register("SelectedListBoxItems", typeof(IList), typeof(MultiSelectListBoxBehavior),
                                        new PropertyMetadata(null, OnSelectedListViewItemsChanged));

        static void OnSelectedListViewItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Must hold a mutable list before the first selection change, since the handler uses it
        /// without a null check.
        /// </summary>
        public IList SelectedListBoxItems
        {
            get => (IList)GetValue(SelectedListBoxItemsProperty);
            set => SetValue(SelectedListBoxItemsProperty, value);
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
            // The OriginalSource check skips SelectionChanged events that bubble up from nested
            // selectors, such as a ComboBox inside an item template.
            if (m_selectionChangedInProgress ||
                e.OriginalSource != AssociatedObject)
                return;

            m_selectionChangedInProgress = true;
            try
            {
                // Removals run before additions, so an item both deselected and reselected in one
                // event ends up in the list.
                foreach (var removedItem in e.RemovedItems)
                {
                    if (SelectedListBoxItems.Contains(removedItem))
                    {
                        SelectedListBoxItems.Remove(removedItem);
                    }
                }

                foreach (var addedItem in e.AddedItems)
                {
                    // The Contains check keeps duplicates out when the list already holds an item.
                    if (!SelectedListBoxItems.Contains(addedItem))
                    {
                        SelectedListBoxItems.Add(addedItem);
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
