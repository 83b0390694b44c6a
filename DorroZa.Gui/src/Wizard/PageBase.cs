/*
 * Base wizard page that forwards show and hide notifications to its view model's OnPageShown and
 * OnPageHidden.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard
{
	public abstract class PageBase : IPage
	{
		public abstract UserControl View { get; }
		public abstract IPageViewModel ViewModel { get; }

		public virtual void OnShow()
		{
			ViewModel.OnPageShown();
		}

		public virtual void OnHide()
		{
			ViewModel.OnPageHidden();
		}
	}

}
