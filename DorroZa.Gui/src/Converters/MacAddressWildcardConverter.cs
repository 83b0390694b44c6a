/*
 * Converts between text and MacAddressWildcard, choosing the output only from the target type.
 * Null becomes a null wildcard or an empty string, and any other target type gets the value back
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DorroZa.Common;

namespace DorroZa.Gui.Converters
{
  public class MacAddressWildcardConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DoConvert(value, targetType);
    }

    /// <summary>
    /// Convert and ConvertBack both call this, so the direction comes from targetType rather than
    /// from which method was called.
    /// </summary>
    private object DoConvert(object value, Type targetType)
    {
      if (targetType == typeof(MacAddressWildcard))
        return ToMacAddressWildcard(value);
      else if (targetType == typeof(string))
        return ToString(value);
      else
        return value;
    }

    private MacAddressWildcard ToMacAddressWildcard(object value)
    {
      return value == null ? null : new MacAddressWildcard(value.ToString());
    }

    private string ToString(object value)
    {
      // Uses the value's own ToString, so a bound wildcard turns into its text form.
      return (value != null ? value.ToString() : null) ?? "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DoConvert(value, targetType);
    }

    #endregion
  }
}
