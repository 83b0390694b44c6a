/*
 * Holds a bindable collection of bread crumbs, a command, and a read-only LastBreadCrumb derived
 * from that collection. Replacing the collection instance runs the change callback, which sets
 * LastBreadCrumb to the collection's final element. The constructor gives each control its own
 * empty collection before the XAML is applied.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroZa.Gui.Controls
{
    /// <summary>
    ///     Interaction logic for BreadCrumbsControl.xaml
    /// </summary>
    public partial class BreadCrumbsControl : UserControl
    {
        /// <summary>
        /// Each control receives its own collection instance in its constructor.
        /// </summary>
        public static readonly DependencyProperty BreadCrumbsProperty = DependencyProperty.Register(
            "BreadCrumbs", typeof(ObservableCollection<BreadCrumb>), typeof(BreadCrumbsControl),
            new PropertyMetadata(new ObservableCollection<BreadCrumb>(), (o, args) => ((BreadCrumbsControl) o).OnBreadCrumbsChanged()));

        /// <summary>
        /// Registered with owner type BreadCrumbsControl.
        /// </summary>
        public static readonly DependencyPropertyKey LastBreadCrumbPropertyKey = DependencyProperty.RegisterReadOnly(
            "LastBreadCrumb", typeof (BreadCrumb), typeof (BreadCrumbsControl), new PropertyMetadata(null));

        /// <summary>
        /// Public identifier for reading and binding; writing needs the key, which the private
        /// setter uses.
        /// </summary>
        public static readonly DependencyProperty LastBreadCrumbProperty = LastBreadCrumbPropertyKey.DependencyProperty;

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand),
            typeof(BreadCrumbsControl), new PropertyMetadata(null));

        public BreadCrumbsControl()
        {
            // Because the new empty collection differs from the default, the change callback runs
            // and LastBreadCrumb becomes null. This comes before InitializeComponent, so values
            // set in XAML replace it afterwards.
            SetCurrentValue(BreadCrumbsProperty, new ObservableCollection<BreadCrumb>());
            InitializeComponent();
        }

        public ObservableCollection<BreadCrumb> BreadCrumbs
        {
            get { return (ObservableCollection<BreadCrumb>) GetValue(BreadCrumbsProperty); }
            set { SetValue(BreadCrumbsProperty, value); }
        }

        public BreadCrumb LastBreadCrumb
        {
            get { return (BreadCrumb)GetValue(LastBreadCrumbProperty); }
            // Only the change callback assigns this, so it follows the collection instance rather
            // than its contents.
            private set { SetValue(LastBreadCrumbPropertyKey, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        private void OnBreadCrumbsChanged()
        {
            // Runs only when the collection instance changes, not on Add or Remove within it;
            // empty or null gives null.
            LastBreadCrumb = BreadCrumbs?.LastOrDefault();
        }
    }
}
