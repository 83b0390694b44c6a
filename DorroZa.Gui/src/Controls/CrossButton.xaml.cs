/*
 * Button subclass whose only behavior is pointing WPF at a default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class CrossButton : Button
    {
        static CrossButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (CrossButton),
                new FrameworkPropertyMetadata(typeof (CrossButton)));
        }
    }
}
