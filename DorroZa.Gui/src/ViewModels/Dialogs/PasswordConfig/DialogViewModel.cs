/*
 * Backs a dialog that sets, changes or clears the project password. The three text fields start
 * empty. When the project already has a password, the current-password field must match it before
 * a new one is accepted, and the new and confirmation fields must always match. Errors are
 * reported per field through the IDataErrorInfo indexer, and the strength shown is computed from
 * the new password on each read. Setting the password stores the confirmed value on the project
 * and closes the dialog with true.
 */
using System.Linq.Expressions;
using DorroZa.Services;
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.PasswordConfig
{
  public class DialogViewModel : 
    DialogViewModelBase,
    IDataErrorInfo,
    IDialogViewModel
  {
    private readonly IProject m_project;
    private readonly IPasswordEvaluator m_passwordEvaluator;
    private string m_currentPassword;
    private string m_newPassword;
    private string m_confirmedNewPassword;

    public DialogViewModel(IProject project, IPasswordEvaluator passwordEvaluator)
    {
      if (project == null)
        throw new System.ArgumentNullException(nameof(project));

      if (passwordEvaluator == null)
        throw new System.ArgumentNullException(nameof(passwordEvaluator));

      m_project = project;
      m_passwordEvaluator = passwordEvaluator;
      m_currentPassword = "";
      m_newPassword = "";
      m_confirmedNewPassword = "";
    }

    /// <summary>
    /// A null project password means the project is unprotected; this dialog never stores an empty
    /// one.
    /// </summary>
    public bool ProjectIsCurrentlyPasswordProtected => m_project.Password != null;

    public string CurrentPassword
    {
      set
      {
        if (string.Equals(m_currentPassword, value, StringComparison.Ordinal))
          return;
        
        m_currentPassword = value;
        RaisePropertyChanged("IsNewPasswordAccepted");
        RaisePropertyChanged("Item");
        RaisePropertyChanged();
      }
      get { return m_currentPassword; }
    }

    public string NewPassword
    {
      set
      {
        if (string.Equals(m_newPassword, value, StringComparison.Ordinal))
          return;
        
        m_newPassword = value;
        RaisePropertyChanged("IsNewPasswordAccepted");
        RaisePropertyChanged("PasswordStrength");
        RaisePropertyChanged("Item");
        RaisePropertyChanged();
        // Raised so that the confirmation field's mismatch error is read again whenever the
        // password it is compared against changes.
        RaisePropertyChanged(() => ConfirmedNewPassword);
      }
      get { return m_newPassword; }
    }

    public string ConfirmedNewPassword
    {
      set
      {
        if (string.Equals(m_confirmedNewPassword, value, StringComparison.Ordinal))
          return;

        m_confirmedNewPassword = value;
        RaisePropertyChanged("IsNewPasswordAccepted");
        RaisePropertyChanged("SetPassword");
        RaisePropertyChanged("Item");
        RaisePropertyChanged();
        RaisePropertyChanged(() => NewPassword);
        RaisePropertyChanged(() => IsNewPasswordAccepted);
      }
      get { return m_confirmedNewPassword; }
    }

    public bool IsNewPasswordAccepted
    {
      get
      {
        // Example: with project password "a", a current password of "b" gives false. With current
        // "a", or with no project password, new and confirmation both "x" gives true.
        if (!(ProjectIsCurrentlyPasswordProtected && m_currentPassword != m_project.Password))
        {
          if (m_newPassword != m_confirmedNewPassword)
            return false;
          
          return true;
        }
        
        return false;
      }
    }

    public ICommand SetPassword
    {
      // Built without a can-execute predicate, so IsNewPasswordAccepted does not disable this
      // command.
      get { return new RelayCommand(DoSetPassword); }
    }

    public PasswordStrength PasswordStrength
    {
      // Evaluated again on every read; the NewPassword setter raises this name.
      get { return m_passwordEvaluator.Examine(NewPassword); }
    }

    private void DoSetPassword()
    {
      // An empty confirmation stores null, which removes the password protection.
      m_project.Password = m_confirmedNewPassword == "" ? null : m_confirmedNewPassword;
      CloseDialogWithResult.Execute(true);
    }

    public string this[string columnName]
    {
      get
      {
        // Property names are compared case-insensitively, and any other name reports no error.
        switch (columnName.ToLower())
        {
          case "currentpassword":
            if (ProjectIsCurrentlyPasswordProtected && m_currentPassword != m_project.Password)
            {
              return "Invalid password.";
            }
            break;
          case "confirmednewpassword":
            if (m_newPassword != m_confirmedNewPassword)
            {
              return "Please confirm your new password.";
            }
            break;
        }
        return null;
      }
    }

    public string Error
    {
      get { return ""; }
    }
  }
}
