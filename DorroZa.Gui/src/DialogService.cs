using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using VendorBranding;
using Microsoft.Win32;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows.Input;
using DorroZa.Common;
using JetBrains.Annotations;
using DorroZa.Gui.View.Dialogs;
using DorroZa.Gui.ViewModels.Dialogs;
using DorroZa.Gui.ViewModels.Dialogs.TextInput;
using MessageBox = DorroZa.Gui.View.Dialogs.MessageBox;

namespace DorroZa.Gui
{
    /// <summary>
	/// Abstracts away dialog creation and display logic, allowing (otherwise isolated) ViewModels to create new dialogs with
	/// parameters (e.g. MessageText) supplied by the ViewModel 
	/// </summary>
	public class DialogService : IDialogService
    {
        private readonly Type m_dialogBaseType;
        private readonly Dictionary<Type, Type> m_viewModelDialogMapping;

        /// <summary>
        /// Prefers the single window that currently has focus and falls back to the main window
        /// when none is active. SingleOrDefault throws if more than one window reports IsActive at
        /// the same time.
        /// </summary>
        public Window ActiveWindow => Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;

        /// <summary>
        /// dialogBaseType is created with Activator.CreateInstance for every dialog and cast to
        /// DialogWindowBase. It therefore needs a public parameterless constructor and must derive
        /// from DialogWindowBase.
        /// </summary>
        public DialogService(Type dialogBaseType)
        {
            if (dialogBaseType == null)
                throw new ArgumentNullException(nameof(dialogBaseType));
            
            m_dialogBaseType = dialogBaseType;
            m_viewModelDialogMapping = new Dictionary<Type, Type>();
        }

        public void ShowCancellingOperationsDialog()
        {
            var dlg = new CancellingOperationsDialog
                      {
                          Owner = Application.Current.MainWindow,
                          WindowStartupLocation = WindowStartupLocation.CenterOwner
                      };
            dlg.ShowDialog();
        }

		/// <summary>
		/// Walks the base-type chain, so a view whose ancestor implements or is
		/// TInterfaceOrBaseClass also passes. GetInterfaces already includes inherited interfaces,
		/// so the recursion only matters when TInterfaceOrBaseClass is a class.
		/// </summary>
		private bool Implements<TInterfaceOrBaseClass>([NotNull] Type concreteType)
		{
			if (concreteType.GetInterfaces().Contains(typeof(TInterfaceOrBaseClass))) return true;
			if (concreteType.BaseType == null) return false;
			if (concreteType.BaseType == typeof(TInterfaceOrBaseClass)) return true;
			return Implements<TInterfaceOrBaseClass>(concreteType.BaseType);
		}

		private DialogWindowBase PrepareDialogWindow<T>([NotNull] T viewModel) where T : IDialogViewModelBase
        {
            // A new window instance is created per call, so a window is never shared between
            // dialogs.
            var dialogWindow = (DialogWindowBase) Activator.CreateInstance(m_dialogBaseType);

			// The lookup uses the static type T, not viewModel.GetType(). A derived view model
			// passed as its base type resolves the base's view, and an unregistered T throws
			// KeyNotFoundException.
			var viewType = m_viewModelDialogMapping[typeof(T)];
			if (!Implements<IDialogView>(viewType)) throw new ApplicationException($"Dialog view {viewType.FullName} does not implement {nameof(IDialogView)}");
			var dialogView = (IDialogView) Activator.CreateInstance(viewType);
			
			// If the view is not a ContentControl the cast yields null and the window shows no
			// content.
			dialogWindow.DialogContent.Content = dialogView as System.Windows.Controls.ContentControl;
            // Each call replaces any commands already on the view model, so reusing a view model
            // rebinds it to the newest window only.
            viewModel.CloseDialog = new RelayCommand(dialogWindow.Close);
            viewModel.CloseDialogWithResult = new RelayCommand<bool>(dialogWindow.CloseWithResult);
            dialogWindow.DataContext = viewModel;
            dialogWindow.ResizeMode = dialogView.Resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            // Binding the title to the view, rather than copying it, lets the window title follow
            // later changes to the view's Title.
            var titleBinding = new Binding(nameof(DialogView.Title)) {Source = dialogView};
            dialogWindow.SetBinding(Window.TitleProperty, titleBinding);

			// ReadLocalValue separates values set directly on the view from defaults and styles.
			// Only locally set sizes count as caller sizing here.
			DependencyObject dialogViewAsDepObj = (DependencyObject) dialogView;
			var callerSpecifiedAnySizingBehaviour = (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MinWidthProperty)  != DependencyProperty.UnsetValue) ||
					(dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MinHeightProperty) != DependencyProperty.UnsetValue) ||
					(dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MaxWidthProperty)  != DependencyProperty.UnsetValue) ||
					(dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MaxHeightProperty) != DependencyProperty.UnsetValue) ||
					(dialogViewAsDepObj.ReadLocalValue(FrameworkElement.WidthProperty)     != DependencyProperty.UnsetValue) ||
					(dialogViewAsDepObj.ReadLocalValue(FrameworkElement.HeightProperty)    != DependencyProperty.UnsetValue) ||
					!double.IsNaN(dialogView.InitialWidth) || !double.IsNaN(dialogView.InitialHeight);

			// With neither InitialWidth nor InitialHeight given, the window sizes to its content.
			// An explicit initial size leaves SizeToContent off so the window can be resized
			// freely.
			var noVisualSizingBehaviourSpecified = double.IsNaN(dialogView.InitialWidth) && double.IsNaN(dialogView.InitialHeight);
			if (noVisualSizingBehaviourSpecified)
				dialogWindow.SizeToContent = SizeToContent.WidthAndHeight;

			// If explicit values have been set, take the content size and add the dialog window chrome
			// and back up to the dialog window since sizing is otherwise controlled by the content size
			if (callerSpecifiedAnySizingBehaviour)
			{
				// The handler is declared before assignment so the lambda can unsubscribe itself.
				// It runs on the first SizeChanged only, once real ActualWidth and ActualHeight
				// exist to measure the chrome.
				SizeChangedEventHandler handler = null;
				handler = (sender, args) =>
				{
					Window dlgWindow = (Window)sender;
					FrameworkElement dlg = (FrameworkElement)dialogView; // Advertised dialog size (minus chrome)
					// Chrome is window size minus content size. For example, a 420-wide window
					// around a 400-wide view gives 20, so MinWidth 300 on the view becomes 320 on
					// the window.
					var windowChromeWidth = dlgWindow.ActualWidth - dlg.ActualWidth;
					var windowChromeHeight = dlgWindow.ActualHeight - dlg.ActualHeight;
                    if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MinWidthProperty)   != DependencyProperty.UnsetValue) dlgWindow.MinWidth  = dlg.MinWidth  + windowChromeWidth;
					if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MinHeightProperty)  != DependencyProperty.UnsetValue) dlgWindow.MinHeight = dlg.MinHeight + windowChromeHeight;
					if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MaxWidthProperty)   != DependencyProperty.UnsetValue) dlgWindow.MaxWidth  = dlg.MaxWidth  + windowChromeWidth;
					if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.MaxHeightProperty)  != DependencyProperty.UnsetValue) dlgWindow.MaxHeight = dlg.MaxHeight + windowChromeHeight;
					if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.WidthProperty)      != DependencyProperty.UnsetValue) dlgWindow.Width     = dlg.Width     + windowChromeWidth;
					if (dialogViewAsDepObj.ReadLocalValue(FrameworkElement.HeightProperty)     != DependencyProperty.UnsetValue) dlgWindow.Height    = dlg.Height    + windowChromeHeight;
					// These run after the Width and Height lines, so an initial size overrides a
					// fixed Width or Height set on the view.
					if (!double.IsNaN(dialogView.InitialWidth))  dlgWindow.Width     = dialogView.InitialWidth  + windowChromeWidth;
					if (!double.IsNaN(dialogView.InitialHeight)) dlgWindow.Height    = dialogView.InitialHeight + windowChromeHeight;
					// Unsubscribing keeps later user resizes from being reset to the declared
					// sizes.
					dialogWindow.SizeChanged -= handler;
				};
				dialogWindow.SizeChanged += handler;
			}

			return dialogWindow;
        }

        /// <summary>
        /// Used to display a modal dialog
        /// </summary>
        /// <typeparam name="T">The type of the viewModel of the dialog to show, must be registered using RegisterDialog before calling this method</typeparam>
        /// <param name="viewModel">The actual viewModel of the dialog to show, the root view will have its DataContext set to this viewModel</param>
        /// <param name="rootDialog">Whether to attach the dialog to the main window (true) or to the currently active, i.e. topmost, window (false). Default: false</param>
        public Boolean? ShowModal<T>([NotNull] T viewModel, Boolean rootDialog = false) where T : IDialogViewModelBase
        {
            var dialog = PrepareDialogWindow(viewModel);
            // Escape runs CloseDialog, which closes the window without setting a result, so
            // ShowDialog returns false.
            dialog.InputBindings.Add(new KeyBinding(viewModel.CloseDialog, Key.Escape, ModifierKeys.None));

            // ActiveWindow can be the main window itself. Owning by the topmost window keeps
            // nested dialogs above the dialog that opened them.
            dialog.Owner = rootDialog ? Application.Current.MainWindow : ActiveWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Disposal happens only after ShowDialog returns. The view model must not be used
            // again once this method returns if it is IDisposable.
            var result = dialog.ShowDialog();
            (viewModel as IDisposable)?.Dispose();
            return result;
        }

        /// <summary>
        /// Used to display a modeless dialog (a nonmodal dialog is displayed in its own window)
        /// </summary>
        public void ShowModeless<T>([NotNull] T viewModel) where T : IDialogViewModelBase
        {
            var dialog = PrepareDialogWindow(viewModel);
            // No Owner is set, so the modeless window is independent of other windows and is
            // centred on the screen.
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var disposableViewModel = viewModel as IDisposable;
            if (disposableViewModel != null)
            {
                // Closed is the only point at which a modeless dialog's lifetime ends, so disposal
                // hangs off this event.
                dialog.Closed += (sender, args) => 
                {
                    // Must dispose view model when window is closed. Dialog itself will not be closed explicitly.
                    disposableViewModel.Dispose();
                };
            }
            dialog.Show();
        }

        /// <summary>
        /// Shows a file save dialog and returns the filename of the user selection (or null if the user canceled)
        /// </summary>
        public string SaveFileDialog(string initialDirectory, string fileName, string defaultExtension, string filter)
        {
            var dlg = new SaveFileDialog { InitialDirectory = initialDirectory, FileName = fileName, DefaultExt = defaultExtension, Filter = filter };
            var result = dlg.ShowDialog();
            
            // ShowDialog returns a nullable bool. Anything other than true, including null, counts
            // as cancelled.
            return result == true ? dlg.FileName : null;
        }

        /// <summary>
        /// Shows a file open dialog and returns the filename of the user selection (or null if the user canceled)
        /// </summary>
        public string OpenFileDialog(string initialDirectory, string fileName, string defaultExtension, string filter)
        {
            var dlg = new OpenFileDialog {InitialDirectory = initialDirectory, FileName = fileName, DefaultExt = defaultExtension, Filter = filter };
            var result = dlg.ShowDialog();

            return result == true ? dlg.FileName : null;
        }

        /// <summary>
        /// Shows a folder open dialog and returns the user selection (or null if the user canceled)
        /// </summary>
        public string OpenFolderDialog(string path)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = path };
            var result = fbd.ShowDialog();

            // Any result other than OK, such as Cancel or closing the window, yields null.
            return result == System.Windows.Forms.DialogResult.OK ? fbd.SelectedPath : null;
        }

        /// <summary>
        /// Registers a ViewModel (e.g. UserPrompt) with the DialogView (e.g. UserPromptView) that the ViewModel should be rendered with
        /// </summary>
        /// <param name="viewModelType">The type of the viewModel we are registering, must be registered before calling ShowModal</param>
        /// <param name="dialogViewType">The type of the view corresponding to the ViewModel</param>
        public void RegisterDialog(Type viewModelType, Type dialogViewType)
        {
            // Registering a view model type again replaces its earlier view instead of throwing.
            m_viewModelDialogMapping[viewModelType] = dialogViewType;
        }

        /// <summary>
        /// Shows a simple dialog containing a text box and "OK" (and "Cancel") buttons. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="title">The caption of the dialog box, or null for no caption!</param>
        /// <param name="initialText">The initial value of the text box</param>
        /// <param name="validationRoutine">DLG: inputString => isValidCondition</param>
        public string TextInputDialog(string title, string initialText = "", Func<string, bool> validationRoutine = null)
        {
            return TextInputDialog(ActiveWindow, title, initialText, validationRoutine);
        }

        /// <summary>
        /// Shows a simple dialog containing a text box and "OK" (and "Cancel") buttons. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="title">The caption of the dialog box, or null for no caption!</param>
        /// <param name="initialText">The initial value of the text box</param>
        /// <param name="validationRoutine">DLG: inputString => isValidCondition</param>
        public string TextInputDialog(Window owner, string title, string initialText = "", Func<string, bool> validationRoutine = null)
        {
            // The text dialog takes its own view and view model directly and does not use the
            // RegisterDialog mapping.
            var viewModel = new ViewModel { Title = title, Input = initialText, ValidationRoutine = validationRoutine };
            var view = new View.Dialogs.TextInput.DialogView(viewModel)
            {
                Owner = owner,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };

            var result = view.ShowDialog();
            // Both false and null results return null, so a null return means cancelled. An empty
            // string is a real answer.
            return result.HasValue && result.Value ? viewModel.Input : null;
        }

        /// <summary>
        /// Shows a simple dialog containing a message (i.e. no captioption) and "OK" button. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        public MessageBoxResult MessageBox(string message)
        {
            return this.MessageBox(this.ActiveWindow, message);
        }

        /// <summary>
        /// Shows a simple dialog containing a message (i.e. no captioption) and "OK" button. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        public MessageBoxResult MessageBox(Window owner, string message)
        {
            // Overloads without a caption show "Dialog" in the title bar.
            return this.MessageBox(owner, message, "Dialog");
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK" button. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        public MessageBoxResult MessageBox(string message, string caption)
        {
            return this.MessageBox(this.ActiveWindow, message, caption);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK" button. The result of the dialog gathering text from the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        public MessageBoxResult MessageBox(Window owner, string message, string caption)
        {
            return this.MessageBox(owner, message, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        public MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons)
        {
            return this.MessageBox(this.ActiveWindow, message, caption, buttons);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        public MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons)
        {
            return this.MessageBox(owner, message, caption, buttons, MessageBoxImage.None);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="image">The message icon</param>
        public MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return this.MessageBox(this.ActiveWindow, message, caption, buttons, image);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="image">The message icon</param>
        public MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return this.MessageBox(owner, message, caption, buttons, MessageBoxResult.None, image);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        public MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult)
        {
            return this.MessageBox(this.ActiveWindow, message, caption, buttons, defaultResult);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        public MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult)
        {
            return this.MessageBox(owner, message, caption, buttons, defaultResult, MessageBoxImage.None);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        /// <param name="image">The message icon</param>
        public MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image)
        {
            return this.MessageBox(this.ActiveWindow, message, caption, buttons, defaultResult, image);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        /// <param name="image">The message icon</param>
        public MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image)
        {
            // Passing null as the check box text makes this the plain message box with no check
            // box.
            var dlg = new MessageBox(owner, caption, message, buttons, image, defaultResult, null);
            dlg.ShowDialog();
            // The return value comes from the dialog's Result property, not from ShowDialog,
            // because it carries which button was pressed.
            return dlg.Result;
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        /// <param name="image">The message icon</param>
        /// <param name="checkBoxMessage">Text for a 'Don't ask again' option, or null if the message box should not ask the user anything</param>
        /// <param name="checkBoxCheckedResult">Whether or not the user has checked the "Don't ask me this again" check box, or false if checkBoxMessage is null</param>
        public MessageBoxResult CheckBoxMessageBox(string message, string caption, MessageBoxButton buttons, 
            MessageBoxResult defaultResult, MessageBoxImage image, string checkBoxMessage, ref bool checkBoxCheckedResult)
        {
            return this.CheckBoxMessageBox(this.ActiveWindow, message, caption, buttons, defaultResult, image, checkBoxMessage, ref checkBoxCheckedResult);
        }

        /// <summary>
        /// Shows a simple dialog containing a message and "OK", "Cancel", "Yes", "No" buttons. The result of the dialog gathering text from 
        /// the user is returned (or null if the user canceled)
        /// </summary>
        /// <param name="owner">The window that owns this dialog, or null for no owner!</param>
        /// <param name="message">The message to write in the dialog box</param>
        /// <param name="caption">The text displayed in the title bar of the dialog box</param>
        /// <param name="buttons">The button(s) that the user can click</param>
        /// <param name="defaultResult">The button of the 'buttons' collection that should be the default button to which the enter key should default to</param>
        /// <param name="image">The message icon</param>
        /// <param name="checkBoxMessage">Text for a 'Don't ask again' option, or null if the message box should not ask the user anything</param>
        /// <param name="checkBoxCheckedResult">Whether or not the user has checked the "Don't ask me this again" check box, or false if checkBoxMessage is null</param>
        public MessageBoxResult CheckBoxMessageBox(Window owner, string message, string caption, MessageBoxButton buttons, 
            MessageBoxResult defaultResult, MessageBoxImage image, string checkBoxMessage, ref bool checkBoxCheckedResult)
        {
            var dlg = new MessageBox(owner, caption, message, buttons, image, defaultResult, checkBoxMessage);
            dlg.ShowDialog();
            // The ref value is always overwritten with the dialog's CheckBoxResult, whatever the
            // caller passed in.
            checkBoxCheckedResult = dlg.CheckBoxResult;
            return dlg.Result;
        }
    }
}
