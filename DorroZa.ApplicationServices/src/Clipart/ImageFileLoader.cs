/*
 * Loads an image file into a WPF bitmap.
 */
using System;
using System.Windows.Media.Imaging;

namespace DorroZa.ApplicationServices.Clipart
{
    public class ImageFileLoader : IImageFileLoader
    {
        public BitmapSource Load(string path)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(path);
            // OnLoad reads the whole image into memory during EndInit, so the file is not held
            // open afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }
}
