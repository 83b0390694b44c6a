/*
 * Presents one simulated link between two devices: the left device and port are shown as source
 * and the right ones as target, each with an icon. Broken reads the model's Up flag live but
 * raises no notification by itself, so callers invoke RaiseBrokenChanged after they change the
 * link.
 */
using System;
using System.Windows.Media.Imaging;
using DorroZa.ApplicationServices;
using DorroZa.Simulator.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public class PhysicalConnection : WeViewModelBase, IPhysicalConnection
    {
        public PhysicalConnection(Connection model, IDevicePainter devicePainter)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (devicePainter == null) throw new ArgumentNullException("devicePainter");

            Model = model;
            // Icons are drawn only here, once, so later changes to the device models do not redraw
            // them.
            SourceBitmap = devicePainter.DrawDevice(model.LeftDevice.Model);
            TargetBitmap = devicePainter.DrawDevice(model.RightDevice.Model);
        }

        public Connection Model { get; }

        public bool Broken => !Model.Up;

        public void RaiseBrokenChanged()
        {
            RaisePropertyChanged("Broken");
        }

        public BitmapSource SourceBitmap { get; }

        public string SourceDeviceHostname => Model.LeftDevice.Hostname;

        public string SourceDeviceMac => Model.LeftDevice.BaseMac?.ToString();

        public string SourcePort => Model.LeftPort.PortName.ToString();

        public BitmapSource TargetBitmap { get; }

        public string TargetDeviceHostname => Model.RightDevice.Hostname;

        public string TargetDeviceMac => Model.RightDevice.BaseMac?.ToString();

        public string TargetPort => Model.RightPort.PortName.ToString();
    }
}
