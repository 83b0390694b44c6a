/*
 * Supplies a reusable key/value list control: PropertyData items hold a string key, a string value
 * and a visibility flag as dependency properties so XAML can bind to them, PropertyDataList groups
 * them, and PropertyList exposes such a list through its Data dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.SelectedDevice
{
    public class PropertyData : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(PropertyData), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(PropertyData), new PropertyMetadata(null));

        /// <summary>
        /// Items default to visible, so an entry is hidden only once IsVisible is set to false.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(PropertyData), new PropertyMetadata(true));

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }

    public class PropertyDataList : System.Collections.Generic.List<PropertyData>
    {

    }

    /// <summary>
    /// Interaction logic for PropertyList.xaml
    /// </summary>
    public partial class PropertyList : UserControl
    {
        public PropertyList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is a single list made once at registration, so every PropertyList without
        /// its own Data starts with that same instance.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(PropertyDataList), typeof(PropertyList), new PropertyMetadata(new PropertyDataList()));

        public PropertyDataList Data
        {
            get { return (PropertyDataList)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
