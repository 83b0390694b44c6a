/*
 * Base window for dialogs whose DataContext may be an IDialogViewModelBase: that view model
 * decides whether the window may close and is told once it has closed. With any other DataContext,
 * closing is never blocked. On load, focus moves to the first focusable element.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.Dialogs;

namespace DorroZa.Gui.View.Dialogs
{

    public partial class DialogWindowBase : Window
    {

        public DialogWindowBase()
        {
            InitializeComponent();
            this.Icon = ServiceLocator.Current.GetInstance<ResourcesViewModel>().ApplicationWindowIcon;
            this.Loaded += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A refusal keeps the window open, and this also holds for CloseWithResult, which goes
            // through Close.
            e.Cancel = !CanClose();
        }

        protected override void OnClosed(EventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            if (DataContext is IDialogViewModelBase viewModel)
                viewModel.DidClose();
        }

        public void CloseWithResult(bool result)
        {
            DialogResult = result;
            Close();
        }

        private bool CanClose()
        {
            if (DataContext is IDialogViewModelBase viewModel)
                return viewModel.CanClose;

            return true;
        }
    }
}
