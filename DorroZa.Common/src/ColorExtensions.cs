/*
 * Lightens or darkens a color by scaling its HSL luminosity by a percentage and converting back to
 * RGB. For example, 20 percent turns luminosity 0.5 into 0.6 when lightening and into 0.4 when
 * darkening.
 */
using System.Windows.Media;

namespace DorroZa.Common
{
    public static class ColorExtensions
    {
        public static Color Lighten(this Color color, int percent)
        {
            var fraction = percent / 100f;
            var hslColor = HslColor.FromRGB(color);
            hslColor.Luminosity = hslColor.Luminosity * (1f + fraction);
            return hslColor.ToRGB();
        }

        public static Color Darken(this Color color, int percent)
        {
            var fraction = percent / 100f;
            var hslColor = HslColor.FromRGB(color);
            hslColor.Luminosity = hslColor.Luminosity * (1f - fraction);
            return hslColor.ToRGB();
        }
    }
}
