/*
 * Exposes node and selection counts, a status text and an idle flag.
 */
namespace DorroZa.Gui.ViewModels
{
    public interface IStatusbarViewModel
    {
        int NumNodes { get; }

        int NumSelected { get; }

        string Status { get; }

        bool IsIdle { get; }
    }
}
