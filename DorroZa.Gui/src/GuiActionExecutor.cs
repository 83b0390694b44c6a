using System;
using System.Windows;
using log4net;

namespace DorroZa.Gui
{
    /// <summary>
    /// Runs an action started from the GUI; an exception is logged and shown to the user under the
    /// given message instead of reaching the dispatcher.
    /// </summary>
    public class GuiActionExecutor : IGuiActionExecutor
    {
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;

        public GuiActionExecutor(IDialogService dialogService, ILog log)
        {
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (log == null) throw new ArgumentNullException(nameof(log));

            m_dialogService = dialogService;
            m_log = log;
        }

        public void ExecuteSafely(string messageOnExceptions, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                m_log.Error(messageOnExceptions, e);
                m_dialogService.MessageBox($"{messageOnExceptions}:\r\n{e.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
