/*
 * Pairs a loaded bitmap with the file name it was loaded from inside the clipart images folder.
 */
using System.Windows.Media.Imaging;

namespace DorroZa.ApplicationServices.Clipart
{
    public class Icon
    {
        public Icon(string imageFileName, BitmapSource bitmapSource)
        {
            ImageFileName = imageFileName;
            BitmapSource = bitmapSource;
        }

        public string ImageFileName { get; }
        public BitmapSource BitmapSource { get; }
    }
}
