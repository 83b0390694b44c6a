/*
 * Declares a wizard's page sequence: the current and next page, the current index out of the
 * total, StepPage with its CanStepPage guard, busy state and a title. Change events cover the
 * page, the guard and the busy state.
 */
using System;

namespace DorroZa.Gui.Wizard
{
    public interface IPageWorkFlow
    {
        IPage CurrentPage { get; }
        event Action<IPage> CurrentPageChanged;

        IPage NextPage { get; }

        int TotalPageCount { get; }
        int CurrentPageIndex { get; }

        void StepPage();
        bool CanStepPage { get; }
        event Action CanStepPageChanged;

        bool IsBusy { get; }
        event Action IsBusyChanged;

        string Title { get; }
    }
}
