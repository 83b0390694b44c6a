/*
 * Wraps a port model for the dialog's port list and shows the port's name, or the text Manually
 * added when the name is null.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public class PortViewModel
    {
        public PortViewModel(IPort port)
        {
            if (port == null)
                throw new ArgumentNullException("port");

            Model = port;
        }

        public string Description { get => Model.Name?.ToString() ?? "Manually added"; }

        public IPort Model { get; }
    }
}
