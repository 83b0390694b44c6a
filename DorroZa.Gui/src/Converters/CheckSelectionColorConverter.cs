/*
 * Picks the brush for a check or selection marker from four bound values: a base brush, an
 * "unselected" flag, an "enabled" flag and an emotion name. When the first three have the expected
 * types, the emotion string maps to the private enum. If the item is unselected, the light palette
 * applies: light green, light gray or the lighter custom hex color. Otherwise the darker palette
 * applies: green, gray or the darker custom hex color. Disabled or neutral items always get the
 * gray of the matching palette, and conversion back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DorroZa.Gui.Converters
{
  public class CheckSelectionColorConverter : IMultiValueConverter
  {
    private enum Emo { Neutral, Positive, Negative }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // This fallback is returned when any of the first three bound values lacks the expected
      // type.
      var selectionColor = Brushes.Gray;

      if (values[0] is SolidColorBrush && values[1] is bool && values[2] is bool)
      {
        selectionColor = (SolidColorBrush) values[0];
        var unselected = (bool) values[1];
        var enabled = (bool) values[2];
        var emotion = Emo.Neutral;

        // Any emotion name other than the three listed keeps the Neutral default, which gives gray
        // in either palette.
        switch ((string) values[3])
        {
          case "Neutral":
            emotion = Emo.Neutral;
            break;
          case "Positive":
            emotion = Emo.Positive;
            break;
          case "Negative":
            emotion = Emo.Negative;
            break;
        }

        if (unselected)
        {
          switch (emotion)
          {
            case Emo.Positive:
              selectionColor = enabled
                ? Brushes.LightGreen
                : Brushes.LightGray;
              break;
            case Emo.Neutral:
              selectionColor = Brushes.LightGray;
              break;
            case Emo.Negative:
              selectionColor = enabled
                ? (SolidColorBrush) new BrushConverter().ConvertFrom("#B55353")
                : Brushes.LightGray;
              break;
          }
        }
        else
        {
          switch (emotion)
          {
            case Emo.Positive:
              selectionColor = enabled
                ? Brushes.Green
                : Brushes.Gray;
              break;
            case Emo.Neutral:
              selectionColor = Brushes.Gray;
              break;
            case Emo.Negative:
              selectionColor = enabled
                ? (SolidColorBrush)new BrushConverter().ConvertFrom("#B24C4C")
                : Brushes.Gray;
              break;
          }
        }
      }

      return selectionColor;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
