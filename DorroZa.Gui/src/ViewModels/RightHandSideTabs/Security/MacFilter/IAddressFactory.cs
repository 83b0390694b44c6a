/*
 * Creates a new MAC filter address entry, taking no input.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IAddressFactory
    {
        IAddress Create();
    }
}
