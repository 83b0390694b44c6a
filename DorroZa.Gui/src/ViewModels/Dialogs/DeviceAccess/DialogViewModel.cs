/*
 * Dialog shell for device access settings. It builds its inner view model from the project once,
 * at construction, through the injected factory. IsModified always returns true.
 */
using DorroZa.Models;
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class DialogViewModel : DialogViewModelBase, IDialogViewModel
  {
    public DialogViewModel(IViewModelFactory deviceSettingsViewModelFactory, IProject project)
    {
      if (deviceSettingsViewModelFactory == null)
        throw new ArgumentNullException(nameof(deviceSettingsViewModelFactory));

      if (project == null)
        throw new ArgumentNullException(nameof(project));

      ViewModel = deviceSettingsViewModelFactory.Create(project);
    }

    public IViewModel ViewModel { get; }

    public bool IsModified => true;
  }
}
