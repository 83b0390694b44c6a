using System;
using System.Windows.Input;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// One port that can take part in ring coupling.
    /// </summary>
    public interface ICouplingViewModel
    {
        /// <summary>
        /// These events let the other couplings react when RiCo or Priority changes.
        /// </summary>
        event EventHandler<EventArgs> RiCoChanged;
        event EventHandler<EventArgs> PriorityChanged;

        IPortViewModel Port { get; }
        bool RiCo { get; set; }
        bool Available { get; set; }

        ICommand PriorityCommand { get; }
        int Priority { get; set; }
    }
}
