/*
 * Scrolls a ListBox to its last item whenever its source collection changes or it becomes visible,
 * as long as Enabled is true. Each request goes through ScrollIntoView, which starts a 50 ms
 * DispatcherTimer only if it is not already running, so a burst of changes produces a single
 * scroll on the next tick. The tick stops the timer and scrolls to Items[Count - 1]. The timer
 * exists only between OnAttached and OnDetaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;
using GalaSoft.MvvmLight;

namespace DorroZa.Gui.Behaviours
{
    public class AutoScrollBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Turning Enabled on also requests a scroll, through OnEnableChanged.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof (bool), typeof (AutoScrollBehavior), 
            new PropertyMetadata(false, (o, args) => ((AutoScrollBehavior)o).OnEnableChanged(args)));

        public bool Enabled
        {
            get { return (bool) GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        private bool m_isDispatcherTimerStarted;
        private DispatcherTimer m_dispatcherTimer;

        protected override void OnAttached()
        {
            base.OnAttached();

            m_dispatcherTimer = new DispatcherTimer();
            m_dispatcherTimer.Tick += OnScrollIntoViewTimer;
            m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(50);
            m_isDispatcherTimerStarted = false;

            // Only a source collection that raises CollectionChanged is watched, and the
            // collection is read once, at attach time.
            var notifyCollectionChanged = AssociatedObject.Items.SourceCollection as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifyCollectionChanged != null) notifyCollectionChanged.CollectionChanged += OnCollectionChanged;
            AssociatedObject.IsVisibleChanged += OnVisibleChanged;
        }

        protected override void OnDetaching()
        {
            var notifyCollectionChanged = AssociatedObject.Items.SourceCollection as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifyCollectionChanged != null) notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
            AssociatedObject.IsVisibleChanged -= OnVisibleChanged;
            m_dispatcherTimer.Tick -= OnScrollIntoViewTimer;
            if (m_isDispatcherTimerStarted) m_dispatcherTimer.Stop();
            m_dispatcherTimer = null;
            m_isDispatcherTimerStarted = false;
            base.OnDetaching();
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Enabled && (bool)e.NewValue) ScrollIntoView();
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Enabled) ScrollIntoView();
        }

        private void OnEnableChanged(DependencyPropertyChangedEventArgs args)
        {
            // The null check covers Enabled being set before OnAttached has created the timer or
            // after OnDetaching has cleared it.
            if ((bool)args.NewValue && m_dispatcherTimer != null) ScrollIntoView();
        }

        private void ScrollIntoView()
        {
            if (!m_isDispatcherTimerStarted)
            {
                m_dispatcherTimer.Start();
                m_isDispatcherTimerStarted = true;
            }
        }

        private void OnScrollIntoViewTimer(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot, so the next change can start it again.
            m_dispatcherTimer.Stop();
            m_isDispatcherTimerStarted = false;

            // The scroll is skipped in the designer and for an empty list, where Items[Count - 1]
            // would be out of range.
            if (!ViewModelBase.IsInDesignModeStatic && AssociatedObject.Items.Count > 0)
                AssociatedObject.ScrollIntoView(AssociatedObject.Items[AssociatedObject.Items.Count - 1]);
        }
    }
}
