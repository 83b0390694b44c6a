/*
 * Keeps the services a command-line tab needs and hands all of them to a new ViewModel on each
 * Create call, so every view model built here shares the same service instances. The constructor
 * stores its arguments without null checks.
 */
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Cli;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IService m_cliService;
        private readonly ILog m_log;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ISelectionService m_selectionService;

        private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
        private readonly IDialogService m_dialogService;
        private readonly IGlobalState m_globalState;

        public ViewModelFactory(IService cliService, ILog log, IUIThreadSynchronizer uiThreadSynchronizer, ISelectionService selectionService, IDeviceViewModelFactory deviceViewModelFactory, IDialogService dialogService, IGlobalState globalState)
        {
            m_cliService = cliService;
            m_log = log;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_selectionService = selectionService;

            m_deviceViewModelFactory = deviceViewModelFactory;
            m_dialogService = dialogService;
            m_globalState = globalState;
        }

        public IViewModel Create()
        {
            // The argument order follows ViewModel's parameter list, not this constructor's. The
            // device factory comes first and the CLI service sixth.
            return new ViewModel(m_deviceViewModelFactory, m_log, m_uiThreadSynchronizer, m_selectionService, m_dialogService, m_cliService, m_globalState);
        }
    }
}
