/*
 * Holds the password typed into a query dialog and notifies the view only when its text really
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace DorroZa.Gui.ViewModels.Dialogs.PasswordQuery
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        public String Password
        {
            get { return m_password; }
            set
            {
                // Ordinal comparison treats strings that differ only in case as different, so a
                // case change still raises a notification.
                if (String.Equals(m_password, value, StringComparison.Ordinal)) return;
                m_password = value;
                RaisePropertyChanged();
            }
        }

        private string m_password;
    }
}
