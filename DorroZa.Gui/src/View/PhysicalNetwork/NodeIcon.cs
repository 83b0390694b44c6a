/*
 * Immutable pairing of an image with its tooltip text, both set once in the constructor.
 */
using System.Windows.Media;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public class NodeIcon
    {
        public NodeIcon(ImageSource image, string tooltip)
        {
            Image = image;
            Tooltip = tooltip;
        }

        public ImageSource Image { get; }

        public string Tooltip { get; }
    }
}
