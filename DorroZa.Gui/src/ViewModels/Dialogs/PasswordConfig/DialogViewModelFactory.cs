/*
 * Pairs each project with the shared password evaluator, checked for null once, to build a
 * password dialog view model; the project is checked by that constructor.
 */
using DorroZa.Services;
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.PasswordConfig
{
  public class DialogViewModelFactory : IDialogViewModelFactory
  {
    private readonly IPasswordEvaluator m_passwordEvaluator;

    public DialogViewModelFactory(IPasswordEvaluator passwordEvaluator)
    {
      if (passwordEvaluator == null)
        throw new ArgumentNullException(nameof(passwordEvaluator));

      m_passwordEvaluator = passwordEvaluator;
    }

    public IDialogViewModel Create(Models.IProject project)
    {
      return new DialogViewModel(project, m_passwordEvaluator);
    }
  }
}
