/*
 * Lets a view model supply OxyPlot Series through a bindable ObservableCollection, copying its
 * contents into the Plot's own Series collection and following later adds, removes and resets.
 * boundSeries records which series this behavior has added, so a Reset can remove exactly those
 * even though the source collection is already empty by then. Replacing the bound collection moves
 * the subscription and swaps the old series for the new ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using OxyPlot.Wpf;

namespace DorroZa.Gui.Behaviours
{
    public class OxyPlotBindableSeriesBehavior : Behavior<Plot>
    {
        /// <summary>
        /// Series this behavior has put into the plot; the only record left once a Reset has
        /// cleared the source.
        /// </summary>
        readonly List<Series> boundSeries = new List<Series>();

        public static readonly DependencyProperty BindableSeriesProperty =
            DependencyProperty.Register(nameof(BindableSeries), typeof(ObservableCollection<Series>),
                                        typeof(OxyPlotBindableSeriesBehavior),
                                        new PropertyMetadata(null, (sender, args) =>
                                                                       ((OxyPlotBindableSeriesBehavior)sender)
                                                                           .OnBindableSeriesChanged(args)));

        /// <summary>
        /// The old collection is handled first, unsubscribed with its series removed, and then the
        /// new one is subscribed with its series added.
        /// </summary>
        void OnBindableSeriesChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                var oldSeriesCollection = (ObservableCollection<Series>)args.OldValue;
                oldSeriesCollection.CollectionChanged -= OnBoundSeriesChanged;
                RemoveFromSeries(oldSeriesCollection);
            }

            if (args.NewValue != null)
            {
                var newSeriesCollection = (ObservableCollection<Series>)args.NewValue;
                newSeriesCollection.CollectionChanged += OnBoundSeriesChanged;
                AddToSeries(newSeriesCollection);
            }
        }

        void OnBoundSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the removal works from boundSeries, copied with
            // ToList because RemoveFromSeries changes it, and then every series now in the sender
            // is added again.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveFromSeries(boundSeries.ToList());
                AddToSeries((IEnumerable<Series>)sender);
                return;
            }
            // Replace brings both lists: replacing series A with B removes A and appends B to the
            // plot.
            if (e.OldItems != null)
                RemoveFromSeries(e.OldItems.OfType<Series>());
            if (e.NewItems != null)
                AddToSeries(e.NewItems.OfType<Series>());
        }

        public ObservableCollection<Series> BindableSeries
        {
            get => (ObservableCollection<Series>)GetValue(BindableSeriesProperty);
            set => SetValue(BindableSeriesProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (BindableSeries != null)
            {
                // Removing before adding leaves exactly one subscription even if one already
                // exists.
                BindableSeries.CollectionChanged -= OnBoundSeriesChanged;
                BindableSeries.CollectionChanged += OnBoundSeriesChanged;
                AddToSeries(BindableSeries);
            }
        }

        protected override void OnDetaching()
        {
            if (BindableSeries != null)
            {
                BindableSeries.CollectionChanged -= OnBoundSeriesChanged;
                RemoveFromSeries(BindableSeries);
            }

            base.OnDetaching();
        }

        void AddToSeries(IEnumerable<Series> seriesEnumerable)
        {
            foreach (var series in seriesEnumerable)
            {
                // Appended at the end, so plot order follows the order in which series were added.
                AssociatedObject.Series.Add(series);
                boundSeries.Add(series);
            }
        }

        void RemoveFromSeries(IEnumerable<Series> seriesEnumerable)
        {
            foreach (var series in seriesEnumerable)
            {
                AssociatedObject.Series.Remove(series);
                boundSeries.Remove(series);
            }
        }
    }
}
