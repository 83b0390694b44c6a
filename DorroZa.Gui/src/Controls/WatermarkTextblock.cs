/*
 * A centred, non-interactive, wrapping placeholder text block with a fixed message and size. Its
 * brush comes from the WatermarkBrush resource, and Foreground is set to null if TryFindResource
 * finds no such resource.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class WatermarkTextblock : TextBlock
    {
        public WatermarkTextblock()
        {
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;
            FontSize = 30;
            IsHitTestVisible = false;
            Foreground = (Brush)TryFindResource("WatermarkBrush");
            Text = "Add devices to start...";
            TextWrapping = TextWrapping.Wrap;
        }
    }
}
