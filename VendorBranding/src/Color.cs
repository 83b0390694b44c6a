/*
 * An immutable 24-bit RGB colour that the vendor resource interfaces use for their theme colours.
 */
namespace VendorBranding
{
    public struct Color
    {
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public Color(byte r, byte g, byte b) {
            Red = r;
            Green = g;
            Blue = b;
        }

        /// <summary>
        /// Each read builds a new value. Color is a struct, so this only copies three bytes.
        /// </summary>
        public static Color White {
            get { return new Color(255, 255, 255); }
        }

        public static Color FromRgb(byte r, byte g, byte b) {
            return new Color(r, g, b);
        }
    }
}
