/*
 * Lets callers register and unregister docked tab items with a flash controller.
 */
namespace DorroZa.Gui.Controls
{
    public interface IDockTabItemFlashController
    {
        void Register(DockedTabItem tabItem);

        void Unregister(DockedTabItem tabItem);
    }
}
