/*
 * Holds a candidate new password and a reset flag, and computes PasswordStrength on each read by
 * passing the current text to the injected evaluator. Setting NewPassword also raises a change for
 * PasswordStrength, so bound views re-read the strength.
 */
using System;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management {

  public class VulnerablePassword : WeViewModelBase {

    private readonly IPasswordEvaluator m_passwordEvaluator;

    private bool m_reset;
    private string m_newPassword;

    /// <summary>
    /// The evaluator is required because every read of PasswordStrength calls it, so a null one is
    /// rejected here instead of failing later on a read.
    /// </summary>
    public VulnerablePassword(IPasswordEvaluator passwordEvaluator) {
      if (passwordEvaluator == null) throw new ArgumentNullException(nameof(passwordEvaluator));

      m_passwordEvaluator = passwordEvaluator;
    }

    public bool Reset {
      get => m_reset;
      set {
        if (m_reset == value) return;

        m_reset = value;
        RaisePropertyChanged(nameof(Reset));
      }
    }

    public string NewPassword {
      get => m_newPassword;
      set {
        if (String.Equals(m_newPassword, value, StringComparison.Ordinal)) return;

        m_newPassword = value;
        RaisePropertyChanged(nameof(PasswordStrength));
        RaisePropertyChanged(nameof(NewPassword));
      }
    }

    public PasswordStrength PasswordStrength => m_passwordEvaluator.Examine(NewPassword);

  }

}
