/*
 * Builds the progress dialog around a CancellationTokenSource supplied by the caller.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    using System.Threading;

    public interface IGenerationDialogViewModelFactory
    {
        IGenerationDialogViewModel Create(CancellationTokenSource cancellationTokenSource);
    }
}
