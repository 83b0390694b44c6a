/*
 * Pairs a yes-or-no check on whether a WPF data object is accepted with the call that performs the
 * drop.
 */
using System.Windows;

namespace DorroZa.Gui.Behaviours
{
    public interface IDropTarget
    {
        bool AcceptsDrop(IDataObject dataObject);

        void Drop(IDataObject dataObject);
    }
}
