/*
 * Declares the project lifecycle operations: bootstrap, new, open by file name or by project,
 * save, save as, queries about unsaved changes and about continuing, cancelling running operations
 * asynchronously, and shutdown.
 */
using System.Threading.Tasks;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface IStandardOperations
    {
        void Bootstrap();

        bool New();

        bool QueryUnsavedChanges();

        bool QueryUserToContinueWith(string operationContextMessage);

        void Save();

        bool SaveAs();

        IProject Open(string fileName = null);

        void Open(IProject project);

        Task CancelOperations();

        void ApplicationShutdown();
    }
}
