using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroZa.Gui.Converters
{
  /// <summary>
  /// Shows an int, or "n/a" for -999, the value a port reports when the figure does not apply to
  /// it (such as the SNR of a port without radio).
  /// </summary>
  public class IntToNotApplicable : IValueConverter
  {
    private const int NotApplicable = -999;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is int number)
        return number == NotApplicable ? "n/a" : number.ToString(culture ?? CultureInfo.CurrentCulture);
      return value?.ToString() ?? "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
