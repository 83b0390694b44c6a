/*
 * Creates project-settings dialog view models. It holds the messenger and both factories, each
 * checked for null once in the constructor, and passes them with the project given to Create into
 * every new DialogViewModel.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        private readonly IMessenger m_messenger;
        private readonly IViewModelFactory m_projectSettingsViewModelFactory;
        private readonly IProjectSettingsFactory m_projectSettingsFactory;

        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="messenger"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="projectSettingsViewModelFactory"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="projectSettingsFactory"/> is <c>null</c>.</para>
        /// </exception>
        public DialogViewModelFactory(IMessenger messenger,
            IViewModelFactory projectSettingsViewModelFactory, IProjectSettingsFactory projectSettingsFactory)
        {
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (projectSettingsViewModelFactory == null) throw new ArgumentNullException(nameof(projectSettingsViewModelFactory));
            if (projectSettingsFactory == null) throw new ArgumentNullException(nameof(projectSettingsFactory));

            m_messenger = messenger;
            m_projectSettingsViewModelFactory = projectSettingsViewModelFactory;
            m_projectSettingsFactory = projectSettingsFactory;
        }

        /// <summary>
        /// Each call returns a fresh dialog view model; a null project is not checked here but is
        /// rejected by the DialogViewModel constructor with ArgumentNullException.
        /// </summary>
        public IDialogViewModel Create(IProject project)
        {
            return new DialogViewModel(project, m_messenger, m_projectSettingsViewModelFactory, m_projectSettingsFactory);
        }
    }
}
