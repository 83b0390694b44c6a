/*
 * Restores and saves the GridView column widths of a ListView, stored as int arrays in
 * IAppSettings.ColumnSizes under the key Id and fetched through the service locator. Loading
 * applies the stored widths. Widths are saved when the ListView unloads or its window starts
 * closing, whichever comes first, and then every handler, Loaded included, is removed, so both
 * restore and save happen at most once per attachment.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.Practices.ServiceLocation;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.Behaviours
{
    public class ListViewColumnMemorizationBehavior : Behavior<ListView>
    {
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register(nameof(Id), typeof(string), typeof(ListViewColumnMemorizationBehavior),
                                        new PropertyMetadata());

        /// <summary>
        /// Window found at load time, kept so the Closing handler can be detached again.
        /// </summary>
        Window m_topWindow;

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_topWindow = Window.GetWindow(AssociatedObject);
            if (m_topWindow != null)
                m_topWindow.Closing += OnTopWindowClosing;

            var gridView = AssociatedObject.View as GridView;
            if (gridView == null)
                return;

            var appSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
            // Without a stored entry for this Id, the columns keep their declared widths.
            if (!appSettings.ColumnSizes.TryGetValue(Id, out var columnSizes))
                return;

            // Applies the smaller of the two counts: with 3 stored widths and 5 columns, the first
            // three are set and the rest stay unchanged.
            for (var i = 0; i < columnSizes.Length && i < gridView.Columns.Count; i++)
            {
                gridView.Columns[i].Width = columnSizes[i];
            }
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveColumnSizes();
            UnsubscribeEventHandlers();
        }

        void OnTopWindowClosing(object sender, System.EventArgs e)
        {
            SaveColumnSizes();
            UnsubscribeEventHandlers();
        }

        void UnsubscribeEventHandlers()
        {
            if (m_topWindow != null)
                m_topWindow.Closing -= OnTopWindowClosing;
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
        }

        void SaveColumnSizes()
        {
            var gridView = AssociatedObject.View as GridView;
            if (gridView == null)
                return;

            var appSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
            // Stores ActualWidth cut to an int, so 120.7 becomes 120, and replaces any earlier
            // entry for this Id.
            appSettings.ColumnSizes[Id] = gridView.Columns
                                                  .Select(c => (int)c.ActualWidth)
                                                  .ToArray();
        }

        /// <summary>
        /// Settings key; ListViews that share an Id share their widths.
        /// </summary>
        public string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
    }
}
