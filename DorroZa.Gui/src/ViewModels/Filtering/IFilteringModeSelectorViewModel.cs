/*
 * Filtering mode picker: the list of available modes and the settable current one.
 */
using System.Collections.Generic;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public interface IFilteringModeSelectorViewModel
    {
        IList<FilteringMode> AvailableModes { get; }
        FilteringMode CurrentMode { set; get; }
    }
}
