/*
 * Describes the FRNT configuration tab: busy and horseshoe flags, and adding the selected TaldeVik
 * nodes behind a can-add check. It also offers remove, port proposal and enable-all commands, and
 * an AddCompleted event.
 */
using System;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface IViewModel
    {
        bool AllowHorseshoeConfiguration { get; set; }

        bool IsBusy { get; set; }

        bool HasAddedDevices { get; }

        void AddSelectedTaldeVikNodesToSelection();

        bool CanAddSelectedTaldeVikNodesToSelection();

        ICommand Remove { get; }

        ICommand ProposePorts { get; }

        ICommand EnableAll { get; }

        event EventHandler<EventArgs> AddCompleted;
    }
}
