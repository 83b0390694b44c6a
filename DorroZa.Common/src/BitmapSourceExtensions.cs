/*
 * Recolors bitmaps with 32 bits per pixel, one pixel at a time. Transform copies the source into a
 * WriteableBitmap, reads each pixel's bytes in blue, green, red, alpha order, passes the color to
 * a callback and writes the result back, then returns the new bitmap. AdjustColors,
 * AddTransparency and Colorize each check their arguments and then supply such a callback. The
 * callbacks shift hue, saturation and luminosity, scale alpha, or replace RGB while keeping alpha.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;

namespace DorroZa.Common
{
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// hueAngularDifference is in degrees. The other two arguments are percentages, so 20 means
        /// 20 percent more.
        /// </summary>
        public static BitmapSource AdjustColors(this BitmapSource source, float hueAngularDifference, float saturationFractionalDifference, float luminosityFractionalDifference)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Format.BitsPerPixel != 32)
            {
                throw new ArgumentException("This extension only works on 32 bit ABGR bitmaps.");
            }

            return source.Transform(color =>
            {
                // Fully transparent pixels are returned untouched.
                if (color.A == 0)
                {
                    return color;
                }

                var hslColor = HslColor.FromRGB(color);
                // The hue is stored in sixths of a circle. Degrees are truncated to an int, e.g.
                // hue 5.5 plus 45 gives 375, which becomes 15, stored as 0.25. A negative sum
                // wraps back into the range 0 to 359.
                var currentHue = ((int)(hslColor.Hue * 60 + hueAngularDifference) % 360 + 360) % 360;
                hslColor.Hue = currentHue / 60f;
                // Luminosity and saturation are scaled by a percentage and clamped to 0..1. For
                // example, luminosity 0.6 with +50 becomes 0.9, and with +100 it becomes 1.2,
                // which is clamped to 1.
                hslColor.Luminosity = Math.Max(0, Math.Min(1, hslColor.Luminosity * (1 + luminosityFractionalDifference / 100)));
                hslColor.Saturation = Math.Max(0, Math.Min(1, hslColor.Saturation * (1 + saturationFractionalDifference / 100)));
                var transformedColor = hslColor.ToRGB();

                // Puts the source pixel's alpha back after the HSL round trip.
                transformedColor.A = color.A;
                return transformedColor;
            });
        }

        public static BitmapSource AddTransparency(this BitmapSource source, byte percent)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (percent > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(percent));
            }

            if (source.Format.BitsPerPixel != 32)
            {
                throw new ArgumentException("This extension only works on 32 bit ABGR bitmaps.");
            }

            return source.Transform(color =>
            {
                // Scales alpha to the given percentage, and integer division truncates: alpha 255
                // at 50 percent gives 12750 / 100 = 127.
                color.A = (byte)(color.A * percent / 100);
                return color;
            });
        }

        /// <summary>
        /// Colors listed in nonColorizedColors, within their fuzzy distance, are left as they are.
        /// </summary>
        public static BitmapSource Colorize(this BitmapSource source, Color color, FuzzyColor[] nonColorizedColors = null)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Format.BitsPerPixel != 32)
            {
                throw new ArgumentException("This extension only works on 32 bit ABGR bitmaps.");
            }

            return source.Transform(pixelColor =>
            {
                if (pixelColor.A > 0)
                {
                    // Only visible pixels are recolored, and of those only the ones not within
                    // range of any listed fuzzy color. A null list recolors all of them.
                    if (nonColorizedColors is null || !nonColorizedColors.Any(c => Equivalent(c, pixelColor)))
                    {
                        pixelColor.R = color.R;
                        pixelColor.G = color.G;
                        pixelColor.B = color.B;
                    }
                }

                return pixelColor;
            });
        }

        private static bool Equivalent(FuzzyColor left, Color right)
        {
            // Straight-line distance in RGB space, ignoring alpha. For example, differences of 3
            // in red and 4 in green give 5, which matches an EquivalenceDistance of 5 or more.
            var euclideanDistance = Math.Sqrt(
                (left.Color.B - right.B) * (left.Color.B - right.B) +
                (left.Color.G - right.G) * (left.Color.G - right.G) +
                (left.Color.R - right.R) * (left.Color.R - right.R)
            );

                return euclideanDistance <= left.EquivalenceDistance;
        }

        public static unsafe BitmapSource Transform(this BitmapSource source, Func<Color, Color> transformPixel)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Format.BitsPerPixel != 32)
            {
                throw new ArgumentException("This extension only works on 32 bit ABGR bitmaps.");
            }

            var writeableBitmap = new WriteableBitmap(source);
            // Lock gives direct access to the back buffer. The finally block unlocks it even if
            // the callback throws.
            writeableBitmap.Lock();
            try
            {
                var height = source.PixelHeight;
                var width = source.PixelWidth;
                // Each row is taken as four bytes per pixel, so in a 10-pixel-wide image the rows
                // start 40 bytes apart.
                var stride = 4 * width;
                var buffer = (byte*)writeableBitmap.BackBuffer;

                // Walk along each row of pixels
                for (var heightIndex = 0; heightIndex < height; heightIndex++)
                {
                    // Walk along each column of pixels on that row
                    for (var widthIndex = 0; widthIndex < width; widthIndex++)
                    {
                        // Retrieve the pixel from the unmanaged aary
                        var direction = (heightIndex * stride) + (widthIndex * 4);
                        // Bytes are laid out blue, green, red, alpha from the lowest address.
                        var pixelColor = Color.FromArgb(buffer[direction + 3], buffer[direction + 2], buffer[direction + 1], buffer[direction + 0]);
                        pixelColor = transformPixel(pixelColor);

                        buffer[direction + 3] = pixelColor.A;
                        buffer[direction + 2] = pixelColor.R;
                        buffer[direction + 1] = pixelColor.G;
                        buffer[direction + 0] = pixelColor.B;
                    }
                }

                // Marks the whole image as changed so the updated pixels are shown.
                writeableBitmap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
            }
            finally
            {
                writeableBitmap.Unlock();
            }

            return writeableBitmap;
        }
    }
}
