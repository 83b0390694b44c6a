/*
 * Lets a ListView act as both a drag source and a drop target for whatever its DataContext offers
 * as IDragSource or IDropTarget. A mouse press records the index of the item under the pointer,
 * and once the pointer moves over a different index while the data context has drag data, a copy
 * drag starts with m_dragging raised for its whole length. Drop handling asks the target once on
 * entry and reuses that answer until the drop, so a drag started from this list is refused by the
 * same list.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace DorroZa.Gui.Behaviours
{
    public class DragDropBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Set in OnDragEnter and reused by OnDragOver and OnDrop, so the target is asked only once
        /// per entry.
        /// </summary>
        bool m_acceptsDrop;
        /// <summary>
        /// Index of the item pressed on, or -1 for none; mouse up resets it to -1.
        /// </summary>
        int m_listViewItemIndex = -1;
        /// <summary>
        /// True only while DoDragDrop runs; that call blocks until the drag ends, so drag events on
        /// this list during that time see it set.
        /// </summary>
        bool m_dragging;


        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.AllowDrop = true;
            AssociatedObject.DragEnter += OnDragEnter;
            AssociatedObject.DragOver += OnDragOver;
            AssociatedObject.DragLeave += OnDragLeave;
            AssociatedObject.Drop += OnDrop;
            AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
            AssociatedObject.PreviewMouseUp += OnPreviewMouseUp;
            AssociatedObject.PreviewMouseMove += OnPreviewMouseMove;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.AllowDrop = false;
            AssociatedObject.DragEnter -= OnDragEnter;
            AssociatedObject.DragOver -= OnDragOver;
            AssociatedObject.DragLeave -= OnDragLeave;
            AssociatedObject.Drop -= OnDrop;
            AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
            AssociatedObject.PreviewMouseUp -= OnPreviewMouseUp;
            AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;

            base.OnDetaching();
        }


        void OnDragEnter(object sender, DragEventArgs e)
        {
            // m_dragging makes the list reject its own drag, and a DataContext that is not an
            // IDropTarget rejects everything.
            m_acceptsDrop = !m_dragging && DropTarget != null && DropTarget.AcceptsDrop(e.Data);
            e.Effects = m_acceptsDrop ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = m_acceptsDrop ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        void OnDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        void OnDrop(object sender, DragEventArgs e)
        {
            // Only data that was accepted on entry is handed to the target.
            if (m_acceptsDrop) DropTarget.Drop(e.Data);
            e.Handled = true;
        }

        /// <summary>
        /// Looked up on each access, so a DataContext change applies to the next drag.
        /// </summary>
        IDropTarget DropTarget => AssociatedObject?.DataContext as IDropTarget;


        /// <summary>
        /// Hit-tests the pointer position and walks up visual parents to the first ListViewItem,
        /// returning -1 if it hits nothing or an area outside any item, such as empty space below
        /// the last row.
        /// </summary>
        int ListViewItemIndexUnderPoint(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition((IInputElement)sender);
            var hit = VisualTreeHelper.HitTest((Visual)sender, position);

            if (hit?.VisualHit == null)
                return -1;

            switch (hit.VisualHit)
            {
                case ListViewItem _:
                    return IndexOfItem((ListViewItem)hit.VisualHit);

                default:
                    for (var parent = VisualTreeHelper.GetParent(hit.VisualHit); parent != null; parent = VisualTreeHelper.GetParent(parent))
                    {
                        if (parent is ListViewItem)
                            return IndexOfItem(parent as ListViewItem);
                    }
                    return -1;
            }
        }

        int IndexOfItem(ListViewItem item)
        {
            return AssociatedObject.ItemContainerGenerator.IndexFromContainer(item);
        }


        /// <summary>
        /// Only a press on an item updates the index, so a press on empty space keeps the earlier
        /// value.
        /// </summary>
        void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var index = ListViewItemIndexUnderPoint(sender, e);
            if (index >= 0)
                m_listViewItemIndex = index;
        }


        bool HasItemUnderMouse => m_listViewItemIndex >= 0;

        /// <summary>
        /// There is no pixel threshold: the drag counts as far enough once the pointer is over
        /// another item or over no item. For example, pressing on item 2 and moving onto item 3
        /// gives 3 != 2 and the drag starts, while moving within item 2 does not.
        /// </summary>
        bool HasDraggedFarEnough(object sender, MouseEventArgs e)
        {
            return m_listViewItemIndex != ListViewItemIndexUnderPoint(sender, e);
        }

        void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (HasItemUnderMouse &&
                DragSource?.DragData != null &&
                HasDraggedFarEnough(sender, e))
            {
                m_dragging = true;
                try
                {
                    // Blocks until the user drops or cancels.
                    DragDrop.DoDragDrop(AssociatedObject, DragSource.DragData, DragDropEffects.Copy);
                }
                catch (COMException)
                {
                    // ignore: no COM drag-handler, or could not resolve type of data from DataObject.
                }
                finally
                {
                    // Cleared in finally so the list accepts drops again even after a
                    // COMException.
                    m_dragging = false;
                }
            }
        }

        void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stop monitoring user dragging mouse cursor over dragged list item.
            m_listViewItemIndex = -1;
        }


        IDragSource DragSource => AssociatedObject?.DataContext as IDragSource;
    }
}
