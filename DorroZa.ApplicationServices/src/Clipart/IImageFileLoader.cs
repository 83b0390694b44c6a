/*
 * Loads a bitmap image from a file path.
 */
using System.Windows.Media.Imaging;

namespace DorroZa.ApplicationServices.Clipart
{
    public interface IImageFileLoader
    {
        BitmapSource Load(string path);
    }
}
