/*
 * Keeps the inner view model factory, checked for null once, and passes it with each project to a
 * new DialogViewModel. That constructor checks the project and builds the inner view model
 * immediately.
 */
using DorroZa.Models;
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class DialogViewModelFactory : IDialogViewModelFactory
  {
    private readonly IViewModelFactory m_deviceSettingsViewModelFactory;

    public DialogViewModelFactory(IViewModelFactory deviceSettingsViewModelFactory)
    {
      if (deviceSettingsViewModelFactory == null)
        throw new ArgumentNullException(nameof(deviceSettingsViewModelFactory));

      m_deviceSettingsViewModelFactory = deviceSettingsViewModelFactory;
    }

    public IDialogViewModel Create(IProject project)
    {
      return new DialogViewModel(m_deviceSettingsViewModelFactory, project);
    }
  }
}
