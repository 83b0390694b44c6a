/*
 * Shows one breadcrumb taken from its DataContext and exposes, through IsLastBreadCrumb, whether
 * that crumb is the last entry of the bound AllBreadCrumbs collection. Clicking runs the bound
 * Command with the crumb as its parameter. The read-only BreadCrumb and IsLastBreadCrumb
 * properties are set only from inside the control, through their property keys.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    /// <summary>
    ///     Interaction logic for BreadCrumbControl.xaml
    /// </summary>
    public partial class BreadCrumbControl : UserControl
    {
        public static readonly DependencyPropertyKey BreadCrumbPropertyKey = DependencyProperty.RegisterReadOnly(
            "BreadCrumb", typeof (BreadCrumb), typeof (BreadCrumbControl), new PropertyMetadata(null));

        public static readonly DependencyProperty BreadCrumbProperty = BreadCrumbPropertyKey.DependencyProperty;

        public static readonly DependencyProperty AllBreadCrumbsProperty =
            DependencyProperty.Register("AllBreadCrumbs", typeof (ObservableCollection<BreadCrumb>), typeof (BreadCrumbControl),
                new PropertyMetadata(null, (o, args) => ((BreadCrumbControl) o).OnAllBreadCrumbsChanged()));

        public static readonly DependencyPropertyKey IsLastBreadCrumbPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsLastBreadCrumb", typeof (bool), typeof (BreadCrumbControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsLastBreadCrumbProperty = IsLastBreadCrumbPropertyKey.DependencyProperty;

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof (System.Windows.Input.ICommand), typeof (BreadCrumbControl), new PropertyMetadata(null));

        public BreadCrumbControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext must be a BreadCrumb or null, since any other object makes this cast
            // throw InvalidCastException. The last-crumb flag is recomputed here because it
            // depends on both this value and AllBreadCrumbs.
            BreadCrumb = (BreadCrumb) e.NewValue;
            OnAllBreadCrumbsChanged();
        }

        public BreadCrumb BreadCrumb
        {
            get { return (BreadCrumb) GetValue(BreadCrumbProperty); }
            private set { SetValue(BreadCrumbPropertyKey, value); }
        }

        public ObservableCollection<BreadCrumb> AllBreadCrumbs
        {
            get { return (ObservableCollection<BreadCrumb>) GetValue(AllBreadCrumbsProperty); }
            set { SetValue(AllBreadCrumbsProperty, value); }
        }

        public bool IsLastBreadCrumb
        {
            get { return (bool) GetValue(IsLastBreadCrumbProperty); }
            private set { SetValue(IsLastBreadCrumbPropertyKey,value); }
        }

        private void OnAllBreadCrumbsChanged()
        {
            // Compares by reference, because BreadCrumb does not override equality. A null or
            // empty collection gives null, so the flag is then true only when BreadCrumb is also
            // null. It is recomputed when the collection instance is replaced or the DataContext
            // changes, not when items are added to or removed from the same collection.
            IsLastBreadCrumb = AllBreadCrumbs?.LastOrDefault() == BreadCrumb;
        }

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        private void OnClickButton(object sender, RoutedEventArgs e)
        {
            // Does nothing when Command is null, and CanExecute is not checked before Execute.
            Command?.Execute(BreadCrumb);
        }
    }
}
