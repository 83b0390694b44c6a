/*
 * Converts colors between WPF RGB bytes and HSL floats. FromRGB scales the channels to 0..1, sets
 * luminosity to the midpoint of the largest and smallest channel, and expresses hue in sixths of
 * the color wheel, so its values run from about -1 to 5 rather than degrees. ToRGB expects that
 * same hue scale: it divides hue by 6 and samples ColorCalc at three offsets, one per channel.
 */
using System;
using System.Windows.Media;

namespace DorroZa.Common
{
    /// <summary>
    /// Color space representation.
    /// </summary>
    public class HslColor
    {
        /// <summary>
        /// Constructs new HSL color space representation.
        /// </summary>
        public HslColor(float hue, float saturation, float luminosity)
        {
            Hue = hue;
            Saturation = saturation;
            Luminosity = luminosity;
        }

        /// <summary>
        /// RGB to HSL color space conversion.
        /// </summary>
        /// <param name="color">RGB color.</param>
        /// <returns>Color in HSL space.</returns>
        public static HslColor FromRGB(Color color)
        {
            return FromRGB(color.R, color.G, color.B);
        }

        /// <summary>
        /// RGB to HSL color space conversion.
        /// </summary>
        /// <param name="red">Red component.</param>
        /// <param name="green">Green component.</param>
        /// <param name="blue">Blue component.</param>
        /// <returns>Color in HSL space.</returns>
        public static HslColor FromRGB(byte red, byte green, byte blue)
        {
            float r = red / 255.0f;
            float g = green / 255.0f;
            float b = blue / 255.0f;
            float min = Math.Min(Math.Min(r, g), b);
            float max = Math.Max(Math.Max(r, g), b);
            float d = max - min;
            float h = 0;
            float s = 0;
            float l = (max + min) / 2;

            // A channel spread below Epsilon is treated as gray, so hue and saturation stay 0.
            if (Math.Abs(d) > Epsilon)
            {
                if (l < 0.5f)
                {
                    s = d/(max + min);
                }
                else
                {
                    s = d/(2 - max - min);
                }

                // Red is checked first, so when red ties with another channel for the maximum, the
                // red formula is used; a negative result here is a hue just below red.
                if (Math.Abs(r - max) < Epsilon)
                {
                    h = (g - b)/d;
                }
                else if (Math.Abs(g - max) < Epsilon)
                {
                    h = 2 + ((b - r)/d);
                }
                else if (Math.Abs(b - max) < Epsilon)
                {
                    h = 4 + ((r - g)/d);
                }
            }

            return new HslColor(h, s, l);
        }

        private const float Epsilon = 0.0001f;

        /// <summary>
        /// Converts HSL color space represnetation to RGB.
        /// </summary>
        /// <returns>Color in RGB color space representation.</returns>
        public Color ToRGB()
        {
            byte r, g, b;
            // With near-zero saturation, all three channels take luminosity times 255; for
            // example, 0.5 gives 128.
            if (Math.Abs(Saturation) < 0.0001)
            {
                r = (byte) Math.Round(Luminosity*255d);
                g = (byte) Math.Round(Luminosity*255d);
                b = (byte) Math.Round(Luminosity*255d);
            }
            else
            {
                // Hue divided by 6 becomes a fraction of a full turn; red at +1/3 and blue at -1/3
                // are shifted from it.
                double h = Hue / 6d;

                double t2;
                if (Luminosity < 0.5)
                {
                    t2 = Luminosity * (1d + Saturation);
                }
                else
                {
                    t2 = (Luminosity + Saturation) - (Luminosity * Saturation); 
                }
                // t2 and t1 are the upper and lower channel levels. Pure red (h 0, s 1, l 0.5)
                // gives t2 = 1 and t1 = 0, which maps to 255, 0, 0.
                double t1 = 2d * Luminosity - t2;

                double tr = h + (1.0 / 3.0);
                double tg = h;
                double tb = h - (1.0 / 3.0);

                tr = ColorCalc(tr, t1, t2);
                tg = ColorCalc(tg, t1, t2);
                double tb2 = ColorCalc(tb, t1, t2);
                r = (byte) Math.Round(tr * 255d);
                g = (byte) Math.Round(tg * 255d);
                b = (byte) Math.Round(tb2 * 255d);
            }

            return Color.FromArgb(255, r, g, b);
        }
    
        /// <summary>
        /// After wrapping c once into 0..1, the curve rises from t1 to t2 in the first sixth, holds
        /// t2 until one half, falls back to t1 by two thirds, then stays at t1.
        /// </summary>
        private static double ColorCalc(double c, double t1, double t2)
        {
            if (c < 0) c += 1d;
            if (c > 1) c -= 1d;
            if (6.0 * c < 1.0) return t1 + (t2 - t1) * 6.0 * c;
            if (2.0 * c < 1.0) return t2;
            if (3.0 * c < 2.0) return t1 + (t2 - t1) * (2.0 / 3.0 - c) * 6.0;
            return t1;
        }

        /// <summary>
        /// Hue component.
        /// </summary>
        public float Hue;
        /// <summary>
        /// Saturation component.
        /// </summary>
        public float Saturation;
        /// <summary>
        /// Luminosity component.
        /// </summary>
        public float Luminosity;
    }
}
