/*
 * Declares the dialog service that view models use to open WPF windows and message boxes without
 * referring to views directly. A dialog view type is registered against a view model type, and
 * ShowModal and ShowModeless take a view model constrained to IDialogViewModelBase. The file,
 * folder and text-input pickers each return a string. The MessageBox overloads come in pairs, one
 * without and one with an explicit owner Window, and each pair adds a caption, buttons, image or
 * default result.
 */
using System;
using System.Windows;
using DorroZa.Gui.ViewModels.Dialogs;

namespace DorroZa.Gui
{
    public interface IDialogService
    {
        Window ActiveWindow { get; }

        /// <summary>
        /// Pairs a view model type with the dialog view type given for it.
        /// </summary>
        void RegisterDialog(Type viewModelType, Type dialogViewType);

        /// <summary>
        /// The nullable bool result has the same shape as WPF's Window.ShowDialog result.
        /// rootDialog defaults to false.
        /// </summary>
        bool? ShowModal<T>(T viewModel, bool rootDialog = false) where T : IDialogViewModelBase;

        void ShowModeless<T>(T viewModel) where T : IDialogViewModelBase;

        string OpenFileDialog(string initialDirectory = null, string fileName = null, string defaultExtension = null, string filter = null);

        string SaveFileDialog(string initialDirectory = null, string fileName = null, string defaultExtension = null, string filter = null);

        string OpenFolderDialog(string path);

        /// <summary>
        /// initialText defaults to an empty string. validationRoutine, when given, takes a string
        /// and returns a bool.
        /// </summary>
        string TextInputDialog(string title, string initialText = "", Func<string, bool> validationRoutine = null);

        string TextInputDialog(Window owner, string title, string initialText = "", Func<string, bool> validationRoutine = null);

        void ShowCancellingOperationsDialog();

        MessageBoxResult MessageBox(string message);

        MessageBoxResult MessageBox(Window owner, string message);

        MessageBoxResult MessageBox(string message, string caption);

        MessageBoxResult MessageBox(Window owner, string message, string caption);

        MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons);

        MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons);

        MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image);

        MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image);

        MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult);

        MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult);

        MessageBoxResult MessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image);

        MessageBoxResult MessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image);

        /// <summary>
        /// Besides the button result, the checkbox state is carried back to the caller through the
        /// ref parameter checkBoxCheckedResult.
        /// </summary>
        MessageBoxResult CheckBoxMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image, string checkBoxMessage, ref bool checkBoxCheckedResult);

        MessageBoxResult CheckBoxMessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxResult defaultResult, MessageBoxImage image, string checkBoxMessage, ref bool checkBoxCheckedResult);
    }
}
