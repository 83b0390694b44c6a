/*
 * Pairs a wizard page's view and view model with show and hide hooks.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard
{
    public interface IPage
    {
        UserControl View { get; }
        IPageViewModel ViewModel { get; }
        void OnShow();
        void OnHide();
    }
}
