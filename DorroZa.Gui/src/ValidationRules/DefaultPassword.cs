/*
 * Wraps a string, null by default, in a dependency property so that it can be a binding target;
 * RejectDefaultPasswordValidationRule compares input against its Value.
 */
using System.Windows;

namespace DorroZa.Gui.ValidationRules
{
    public class DefaultPassword : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (string),
            typeof (DefaultPassword), new PropertyMetadata(null));

        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
