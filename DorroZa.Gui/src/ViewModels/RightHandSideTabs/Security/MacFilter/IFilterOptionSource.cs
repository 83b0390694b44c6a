/*
 * Exposes the current filter code and an event raised with each new code.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IFilterOptionSource
    {
        event Action<FilterOption.Code> FilterChangedEvent;
        FilterOption.Code CurrentFilter { get; }
    }
}
