/*
 * Shows the bar graphic for a SignalStrength value by placing the resource keyed by that value
 * into the Viewbox, refreshing on each property change.
 */
using System.Windows;
using System.Windows.Controls;
using DorroZa.Services;

namespace DorroZa.Gui.View.Common
{
    /// <summary>
    ///     Interaction logic for SignalBarView.xaml
    /// </summary>
    public partial class SignalBarView : UserControl
    {
       
        public static readonly DependencyProperty SignalStrengthProperty = 
            DependencyProperty.Register("SignalStrength", typeof(SignalStrength), typeof(SignalBarView), new PropertyMetadata(default(SignalStrength), (o, args) => ((SignalBarView)o).OnSignalStrengthChanged()));

        public SignalStrength SignalStrength
        {
            get { return (SignalStrength)GetValue(SignalStrengthProperty); }
            set { SetValue(SignalStrengthProperty, value); }
        }

        public SignalBarView()
        {
            InitializeComponent();

            // The change callback fires only when the value differs, so the default strength is
            // drawn here.
            SetBars();
        }

        private void OnSignalStrengthChanged()
        {
            SetBars();
        }

        private void SetBars()
        {
            // Each SignalStrength value needs a UIElement resource under that key; a missing key
            // yields null and an empty Viewbox.
            Viewbox.Child = (UIElement)Resources[SignalStrength];
        }
    }
}
