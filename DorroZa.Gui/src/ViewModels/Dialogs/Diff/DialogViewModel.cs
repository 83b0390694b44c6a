/*
 * Holds the text of a diff for a dialog and runs a callback supplied by the caller when the view
 * model is disposed. The factory builds one view model per call. The close commands are left for
 * the owner to assign.
 */
using System;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.Diff
{
    public class DialogViewModel : IDialogViewModel, IDisposable
    {
        public DialogViewModel(string diffContent, Action whenDisposed)
        {
            // Both arguments are required, so DiffContent and the dispose callback are never null.
            if (diffContent == null) throw new ArgumentNullException("diffContent");
            if (whenDisposed == null) throw new ArgumentNullException("whenDisposed");

            DiffContent = diffContent;
            m_whenDisposed = whenDisposed;
        }

        public ICommand CloseDialog { get; set; }

        public ICommand CloseDialogWithResult { get; set; }

        /// <summary>
        /// This dialog never blocks closing.
        /// </summary>
        public bool CanClose
        {
            get { return true; }
        }

        public void DidClose()
        {
        }

        public string DiffContent { get; }
        /// <summary>
        /// The callback runs on every Dispose call, with no guard, so disposing twice runs it
        /// twice.
        /// </summary>
        public void Dispose()
        {
            m_whenDisposed.Invoke();
        }

        private readonly Action m_whenDisposed;
    }

    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        public IDialogViewModel Create(string diffContent, Action whenDisposed)
        {
            return new DialogViewModel(diffContent, whenDisposed);
        }
    }
}
