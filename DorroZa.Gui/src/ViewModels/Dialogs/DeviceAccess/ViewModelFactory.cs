/*
 * Holds the selection service, the dialog service and the row factory, and passes them with a
 * project to each new device access ViewModel. The selection is read inside that constructor, so
 * each Create captures the selection as it is at that moment. The row factory is not checked for
 * null here; a null one is rejected only when Create builds the ViewModel.
 */
using DorroZa.ApplicationServices;
using DorroZa.Models;
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class ViewModelFactory : IViewModelFactory
  {
    private readonly ISelectionService m_selectionService;
    private readonly IDialogService m_dialogService;
    private readonly IDeviceViewModelFactory m_deviceViewModelFactory;

    public ViewModelFactory(ISelectionService selectionService, IDialogService dialogService, IDeviceViewModelFactory deviceViewModelFactory)
    {
      if (selectionService == null)
        throw new ArgumentNullException(nameof(selectionService));

      if (dialogService == null)
        throw new ArgumentNullException(nameof(dialogService));

      m_selectionService = selectionService;
      m_dialogService = dialogService;
      m_deviceViewModelFactory = deviceViewModelFactory;
    }

    public IViewModel Create(IProject project)
    {
      return new ViewModel(m_selectionService, project, m_dialogService, m_deviceViewModelFactory);
    }
  }
}
