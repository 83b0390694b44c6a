/*
 * Declares one RSTP port's enable and admin-edge flags, plus its membership in an aggregate port.
 */
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    public interface IPortViewModel
    {
        SingleTaldeVikPortName PortName { get; }

        bool Enable { get; set; }
        bool AdminEdge { get; set; }

        bool IsAggregated { get; }

        string ParentPortDescription { get; }
    }
}
