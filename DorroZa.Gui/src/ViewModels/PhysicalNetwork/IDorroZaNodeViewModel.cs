namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// The node that stands for the machine running this program.
    /// </summary>
    public interface IDorroZaNodeViewModel : INetworkNodeViewModel
    {
    }
}
