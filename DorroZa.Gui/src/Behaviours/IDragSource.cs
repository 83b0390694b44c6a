/*
 * Exposes the WPF data object that a drag source hands over when a drag starts.
 */
using System.Windows;

namespace DorroZa.Gui.Behaviours
{
    public interface IDragSource
    {
        IDataObject DragData { get; }
    }
}
