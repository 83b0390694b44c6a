/*
 * Declares the MAC filter tab's view model: scan state flags, the current results and selection,
 * elapsed running time and a choice of filter options. Its commands scan, finish scanning, remove,
 * optimize, apply, and enable or disable ports in bulk.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IViewModel
    {
        bool IsIdle { get; }
        bool IsScanning { get; }
        bool IsApplying { get; }
        IScanResults ScanResults { get; }
        object SelectedItem { get; set; }

        TimeSpan RunningTime { get; }

        // Filter Options.
        IEnumerable<FilterOption> FilterOptions { get; }
        FilterOption SelectedFilterOption { get; set; }
        
        // Buttons & misc off-screen.
        ICommand Remove { get; }
        ICommand Optimize { get; }
        ICommand Apply { get; }
        ICommand FinishScanning { get; }
		
        ICommand EnableAllUsedPorts { get; }
        ICommand DisableAllUnusedPorts { get; }

        ICommand Scan { get; }
		ICommand RemoveAll { get; }
    }
}
