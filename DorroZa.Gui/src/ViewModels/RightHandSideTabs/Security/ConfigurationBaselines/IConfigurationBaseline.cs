using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// Provides ability to select a configuration file, 
    /// refresh their contents if needed and initiate the
    /// 'application' process.
    /// </summary>
    public interface IConfigurationBaseline
    {
        ConfigurationBase SelectedConfiguration { get; set; }
        ObservableCollection<ConfigurationBase> Configurations { get; }
        ICommand Refresh { get; }
        void Apply();
    }
}
