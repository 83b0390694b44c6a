using System;
using System.Windows.Media.Imaging;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Clipart
{
    /// <summary>
    /// Loads an image from a file path.
    /// </summary>
    public interface IImageFileLoader
    {
        BitmapSource Load(String path);
    }

    /// <summary>
    /// Icons for unknown devices; GarbageCollect removes icons that are no longer in use.
    /// </summary>
    public interface IService
    {
        BitmapSource GetIcon(IUnknownDeviceNode unknownDevice);
        void ImportIcon(IUnknownDeviceNode unknownDevice, String iconFilePath);
        void GarbageCollect();
    }
}
