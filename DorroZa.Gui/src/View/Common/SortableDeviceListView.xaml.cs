/*
 * Wraps a device grid whose fourth column, an issues column taken from Resources, is inserted or
 * removed to follow ShowIssues. AllowOrdering is a bindable flag defaulting to true and is not
 * read here.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;

namespace DorroZa.Gui.View.Common
{
    /// <summary>
    /// Interaction logic for SortableDeviceListView.xaml
    /// </summary>
    public partial class SortableDeviceListView
    {
        public static readonly DependencyProperty ShowIssuesProperty =
            DependencyProperty.Register(nameof(ShowIssues), typeof(bool), typeof(SortableDeviceListView), new PropertyMetadata(false, (o, args) => ((SortableDeviceListView)o).OnShowIssuesChanged()));

        public static readonly DependencyProperty AllowOrderingProperty =
            DependencyProperty.Register(nameof(AllowOrdering), typeof(bool), typeof(SortableDeviceListView), new PropertyMetadata(true));


        public bool ShowIssues
        {
            get { return (bool)GetValue(ShowIssuesProperty); }
            set { SetValue(ShowIssuesProperty, value); }
        }
        
        public bool AllowOrdering
        {
            get { return (bool)GetValue(AllowOrderingProperty); }
            set { SetValue(AllowOrderingProperty, value); }
        }
        
        public SortableDeviceListView()
        {
            InitializeComponent();

            // ShowIssues defaults to false and its callback runs only on change, so the
            // constructor aligns the columns with the starting value.
            SetupIssuesColumn();
        }

        private void OnShowIssuesChanged()
        {
            SetupIssuesColumn();
        }

        private void SetupIssuesColumn()
        {
            // Assumes the XAML defines three columns without issues, so a fourth column means the
            // issues column is present. Example: ShowIssues true with 3 columns inserts it at
            // index 3; false with 4 columns removes index 3; matching states return early.
            var hasColumn = Grid.Columns.Count >= 4;

            if (ShowIssues == hasColumn)
                return;

            if (!ShowIssues)
            {
                Grid.Columns.RemoveAt(3);
            }
            else
            {
                Grid.Columns.Insert(3, (GridViewColumn)Resources["IssuesColumnDefinition"]);
            }
        }
    }
}
