/*
 * Declares a wizard page's view model: step permission and busy state, each with a change event,
 * plus show and hide hooks.
 */
using System;

namespace DorroZa.Gui.Wizard
{
    public interface IPageViewModel
    {
        bool AllowStepPage { get; }
        event Action AllowStepPageChanged;

        bool IsBusy { get; }
        event Action IsBusyChanged;

        void OnPageShown();
        void OnPageHidden();

        void OnHiding(HidingEvent @event);
    }
}
