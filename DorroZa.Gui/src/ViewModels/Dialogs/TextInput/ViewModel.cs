/*
 * Backs a generic text-input dialog with a title, the entered text and an optional validation
 * delegate; IsValidInput is derived from the last two and re-raised whenever either changes.
 */
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.TextInput
{
    public class ViewModel : WeViewModelBase
    {
        private string m_title;
        private string m_input;
        private Func<string, bool> m_isValid;

        public string Title
        {
            set
            {
                if (String.Equals(m_title, value, StringComparison.Ordinal))
                    return;

                m_title = value;
                RaisePropertyChanged(nameof(Title));
            }
            get { return m_title; }
        }

        public string Input
        {
            set
            {
                if (String.Equals(m_input, value, StringComparison.Ordinal))
                    return;

                m_input = value;
                RaisePropertyChanged(nameof(IsValidInput));
                RaisePropertyChanged(nameof(Input));
            }
            get { return m_input; }
        }

        public Func<string, bool> ValidationRoutine
        {
            set
            {
                // Object.Equals on delegates compares target and method, so assigning an
                // equivalent delegate raises nothing.
                if (Object.Equals(m_isValid, value))
                    return;

                m_isValid = value;
                RaisePropertyChanged(nameof(IsValidInput));
                RaisePropertyChanged(nameof(ValidationRoutine));
            }
            get { return m_isValid; }
        }

        /// <summary>
        /// With no validator every input, null included, counts as valid; otherwise the delegate
        /// receives Input as it stands, which may be null.
        /// </summary>
        public bool IsValidInput => ValidationRoutine == null || ValidationRoutine(Input);
    }
}
