using System;
using System.Windows;
using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui
{
    /// <summary>
    /// Ends or restarts the running application. Closing goes through the main window, so its
    /// position and splitters are stored before the application shuts down.
    /// </summary>
    public class ApplicationControl : IApplicationControl
    {
        private readonly IStandardOperations m_standardOperations;

        public ApplicationControl(IStandardOperations standardOperations)
        {
            if (standardOperations == null) throw new ArgumentNullException(nameof(standardOperations));
            m_standardOperations = standardOperations;
        }

        /// <summary>
        /// Running critical commands and unsaved changes are asked about first; declining either
        /// keeps the application running.
        /// </summary>
        public void AskToShutdown()
        {
            if (!m_standardOperations.QueryUserToContinueWith("Do you want to exit?"))
                return;
            if (!m_standardOperations.QueryUnsavedChanges())
                return;
            Shutdown();
        }

        public void Shutdown()
        {
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null && mainWindow.IsLoaded)
                mainWindow.Close();
            else
                Application.Current.Shutdown();
        }

        /// <summary>
        /// The application restarts with the simulation switch toggled and the open project.
        /// </summary>
        public void SwitchMode()
        {
            ((App)Application.Current).SwitchMode();
        }
    }
}
