/*
 * Wraps a simulator connection for display, giving a bitmap, hostname, MAC and port for each end,
 * along with whether the link is broken.
 */
using System.Windows.Media.Imaging;
using DorroZa.Simulator.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public interface IPhysicalConnection
    {
        Connection Model { get; }

        bool Broken { get; }

        /// <summary>
        /// Broken has no setter here, so this method is how callers signal a change to it.
        /// </summary>
        void RaiseBrokenChanged();

        BitmapSource SourceBitmap { get;  }

        string SourceDeviceHostname { get; }

        string SourceDeviceMac { get; }

        string SourcePort { get; }

        BitmapSource TargetBitmap { get; }

        string TargetDeviceHostname { get; }

        string TargetDeviceMac { get; }

        string TargetPort { get; }
    }
}
