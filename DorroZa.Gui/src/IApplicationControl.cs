/*
 * Contract for shutting down the application and switching its mode.
 */
namespace DorroZa.Gui
{
    public interface IApplicationControl
    {
        void AskToShutdown();
        void Shutdown();
        void SwitchMode();
    }
}
