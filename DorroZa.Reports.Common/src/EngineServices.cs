/*
 * Supplies report code with GDI+ images: a picture per device and a topology screenshot. Device
 * pictures arrive from the painter as WPF bitmaps, are copied pixel by pixel into System.Drawing
 * bitmaps, and are cached by device node so each node is drawn once per instance.
 */
namespace DorroZa.Reports.Common
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using DorroZa.ApplicationServices;
    using DorroZa.Models.PhysicalNetwork;
    using DorroZa.Reports;

    public class EngineServices : IEngineServices
    {
        private readonly ITopologyScreenShotSource m_topologyScreenShotSource;
        private readonly IDevicePainter m_devicePainter;
        /// <summary>
        /// Keyed by device node; it also serves as the lock object for lookups.
        /// </summary>
        private readonly IDictionary<IDeviceNode, ImageReference> m_imageCache = new Dictionary<IDeviceNode, ImageReference>();

        public EngineServices(ITopologyScreenShotSource topologyScreenShotSource, IDevicePainter devicePainter)
        {
            if (topologyScreenShotSource == null)
            {
                throw new ArgumentNullException("topologyScreenShotSource");
            }

            this.m_topologyScreenShotSource = topologyScreenShotSource;
            this.m_devicePainter = devicePainter;
        }

        public Image LookupDeviceImage(IDeviceNode device)
        {
            // The lock covers both the lookup and the insert, so two threads asking for the same
            // new device cannot both draw it and then clash on Add.
            lock (this.m_imageCache)
            {
                ImageReference imageReference;
                if (this.m_imageCache.TryGetValue(device, out imageReference))
                {
                    // Every caller gets the same Image instance for a given device.
                    return imageReference.Image;
                }

                var image = this.MakeImage(this.m_devicePainter.DrawDevice(device));
                this.m_imageCache.Add(device, new ImageReference(image));
                return image;
            }
        }

        private Image MakeImage(BitmapSource wpfImage)
        {
            var convertedBitmap = new FormatConvertedBitmap();
            convertedBitmap.BeginInit();
            convertedBitmap.Source = wpfImage;
            // Bgra32 stores bytes in the same order as GDI+ Format32bppArgb, so pixel rows copy
            // across unchanged.
            convertedBitmap.DestinationFormat = System.Windows.Media.PixelFormats.Bgra32;
            convertedBitmap.EndInit();
            var bmp = new Bitmap(convertedBitmap.PixelWidth, convertedBitmap.PixelHeight, PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new Rectangle(System.Drawing.Point.Empty, bmp.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // An empty rect copies the whole image into a buffer of rows times stride, e.g. 100
            // rows of 400 bytes gives 40000.
            convertedBitmap.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }

        public Image GetTopologyImage()
        {
            // A new screenshot is taken and decoded on every call; nothing is cached.
            return LoadBitmap(this.m_topologyScreenShotSource.TakeScreenShot());
        }

        private static Image LoadBitmap(IEnumerable<byte> imageBytes)
        {
            return new Bitmap(new System.IO.MemoryStream(imageBytes.ToArray()));
        }
        
        private class ImageReference
        {
            public ImageReference(Image image)
            {
                this.Image = image;
            }

            public Image Image { get; }
        }
    }
}
