/*
 * Turns several bound values into one Visibility through the framework's
 * BooleanToVisibilityConverter. With the parameter "or" any true value gives Visible; otherwise
 * every value must be true. Unset values count as false. With no values, "or" yields Collapsed and
 * the default mode yields Visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DorroZa.Gui.Converters
{
  public class MultipleBooleansVisibilityConverter : IMultiValueConverter
  {
    private static readonly System.Windows.Controls.BooleanToVisibilityConverter s_converter = new System.Windows.Controls.BooleanToVisibilityConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (string.Equals("or", parameter as string))
        return s_converter.Convert(values.Any(value => value != DependencyProperty.UnsetValue && (bool) value),
                                   targetType, parameter, culture);
      else
        return s_converter.Convert(values.All(value => value != DependencyProperty.UnsetValue && (bool)value),
                                   targetType, parameter, culture);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
