/*
 * Converts in both directions between text and CidrAddress through one shared helper. The helper
 * picks the direction from the requested target type alone, so either binding direction works.
 * Null passes through as null, and any other pairing of value type and target type throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DorroZa.Common;

namespace DorroZa.Gui.Converters
{
  public class CidrAddressConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return PerformConvert(value, targetType);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return PerformConvert(value, targetType);
    }

    private object PerformConvert(object value, Type targetType)
    {
      if (value == null)
        return null;
      if (value is string && targetType == typeof(CidrAddress))
        return new CidrAddress((string)value);
      if (value is CidrAddress && targetType == typeof(string))
        return value.ToString();
      throw new NotSupportedException();
    }

    #endregion
  }
}
