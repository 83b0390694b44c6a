/*
 * Base for dialog view models: hosts set the close commands, closing is allowed by default, and
 * the after-close hook does nothing.
 */
using GalaSoft.MvvmLight;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs
{
	public abstract class DialogViewModelBase : WeViewModelBase, IDialogViewModelBase
	{
		public virtual ICommand CloseDialog { get; set; }

		public virtual ICommand CloseDialogWithResult { get; set; }

		public virtual bool CanClose => true;

		public virtual void DidClose() { }
	}
}
