/*
 * Looks up, imports and prunes the icons assigned to unknown device nodes.
 */
using System.Windows.Media.Imaging;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Clipart
{
    public interface IService
    {
        BitmapSource GetIcon(IUnknownDeviceNode unknownDevice);
        void ImportIcon(IUnknownDeviceNode unknownDevice, string iconFilePath);
        void GarbageCollect();
    }
}
