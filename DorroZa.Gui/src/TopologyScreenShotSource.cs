using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.View.PhysicalNetwork;

namespace DorroZa.Gui
{
    /// <summary>
    /// Renders the physical network graph of the main window to PNG bytes: the whole graph, not
    /// only the part in view, on a white background. Null when the main window shows no graph.
    /// </summary>
    public class TopologyScreenShotSource : ITopologyScreenShotSource
    {
        private const double ScreenDpi = 96.0;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public TopologyScreenShotSource(IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public IEnumerable<byte> TakeScreenShot()
        {
            return TakeScreenShot(ScreenDpi);
        }

        /// <summary>
        /// May be called from any thread; the rendering itself runs on the UI thread.
        /// </summary>
        public IEnumerable<byte> TakeScreenShot(double dpi)
        {
            if (dpi <= 0) throw new ArgumentOutOfRangeException(nameof(dpi));
            return m_uiThreadSynchronizer.Call(() => Render(dpi));
        }

        private static byte[] Render(double dpi)
        {
            var graph = UIHelper.FindChild<TopologyGraphLayout>(Application.Current?.MainWindow);
            if (graph == null)
                return null;

            var bounds = VisualTreeHelper.GetDescendantBounds(graph);
            if (bounds.IsEmpty || bounds.Width < 1 || bounds.Height < 1)
                return null;

            var scale = dpi / ScreenDpi;
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(bounds.Width * scale), (int)Math.Ceiling(bounds.Height * scale), dpi, dpi, PixelFormats.Pbgra32);
            var drawing = new DrawingVisual();
            using (var context = drawing.RenderOpen())
            {
                var area = new Rect(bounds.Size);
                context.DrawRectangle(Brushes.White, null, area);
                context.DrawRectangle(new VisualBrush(graph) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, area);
            }
            bitmap.Render(drawing);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
