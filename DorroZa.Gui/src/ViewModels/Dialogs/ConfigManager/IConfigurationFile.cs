/*
 * One stored configuration file: its path and name, owning device, CLI version, and a settable
 * orphan flag.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IConfigurationFile
    {
        string FullPath { get; }
        string File { get; }
        IDevice Device { get; }

        bool IsOrphan { get; set; }
        string CliVersion { get; }
    }
}
