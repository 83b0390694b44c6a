using DorroZa.Common;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// One FRNT port; when it belongs to an aggregate port, IsAggregated and ParentPortDescription
    /// describe that.
    /// </summary>
    public interface IPortViewModel
    {
        SingleTaldeVikPortName PortName { get; }
        bool IsAggregated { get; }
        bool IsDualhoming { get; }

        string ParentPortDescription { get; }
    }
}
