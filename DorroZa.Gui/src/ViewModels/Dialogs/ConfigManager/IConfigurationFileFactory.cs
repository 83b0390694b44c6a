/*
 * Builds a configuration file entry from its full path alone.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IConfigurationFileFactory
    {
        IConfigurationFile Create(string fullPath);
    }
}
