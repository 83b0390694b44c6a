/*
 * View model for the wizard page that chooses the export file and optional password protection.
 * Path, Password and ShouldPasswordProtectFile are kept in the shared WorkFlowContext, while
 * VerifiedPassword stays on this page. Each setter ignores a value equal to the current one,
 * stores the new value and recomputes AllowStepPage from the same three validators that
 * InitalizeValidationRules registers. Browse opens a save dialog and assigns the chosen file
 * through Path.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Windows.Input;
using DorroZa.Gui.ViewModels;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export.PathSelection
{
    public class ViewModel : PageViewModelBase
    {
        private readonly WorkFlowContext m_workFlowContext;
        /// <summary>
        /// The confirmation entry is held here only and is never written to the context.
        /// </summary>
        private string m_verifiedPassword;

        public ViewModel(WorkFlowContext workFlowContext)
        {
            if (workFlowContext == null)
                throw new ArgumentNullException("workFlowContext");
            m_workFlowContext = workFlowContext;
            Browse = new RelayCommand(DoBrowseFile);
        }

        public ICommand Browse { get; }

        public string Path
        {
            get => m_workFlowContext.Path;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change.
                if (string.Equals(Path, value, StringComparison.Ordinal))
                    return;
                m_workFlowContext.Path = value;
                AllowStepPage = EvaluateAllowStepPage();
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get => m_workFlowContext.Password;
            set
            {
                if (string.Equals(Password, value, StringComparison.Ordinal))
                    return;
                m_workFlowContext.Password = value;
                AllowStepPage = EvaluateAllowStepPage();
                // VerifiedPassword's rule depends on Password, so its change is raised as well and
                // bound views re-read it.
                this.RaisePropertyChanged(() => VerifiedPassword);
                RaisePropertyChanged();
            }
        }

        public string VerifiedPassword
        {
            get => m_verifiedPassword;
            set
            {
                if (string.Equals(m_verifiedPassword, value, StringComparison.Ordinal))
                    return;
                m_verifiedPassword = value;
                RaisePropertyChanged();
                AllowStepPage = EvaluateAllowStepPage();
            }
        }

        public bool ShouldPasswordProtectFile
        {
            get => m_workFlowContext.ShouldPasswordProtectFile;
            set
            {
                if (ShouldPasswordProtectFile == value)
                    return;
                m_workFlowContext.ShouldPasswordProtectFile = value;
                AllowStepPage = EvaluateAllowStepPage();
                // Toggling protection changes the result of both password rules, so every property
                // is re-raised.
                RaiseAllPropertiesChanged();
                RaisePropertyChanged();
            }
        }

        private bool EvaluateAllowStepPage()
        {
            // Passes when a path is set and, with protection on, a password is entered and both
            // password entries agree; with protection off only the path matters.
            return ValidatePath(m_workFlowContext.Path) == null && ValidatePassword(m_workFlowContext.Password) == null
                && ValidateVerifiedPassword(VerifiedPassword) == null;
        }

        private void DoBrowseFile()
        {
            // The filter lists description and pattern pairs separated by bars: .tprj files first,
            // then all files.
            const string FILTER = "Template project files (*.tprj)|*.tprj|All files (*.*)|*.*";
            string selectedFileName = m_workFlowContext.DialogService.SaveFileDialog(
                m_workFlowContext.ApplicationSettings.DefaultProjectTemplateFolder, "", "*.tprj", FILTER);
            // A null result leaves Path unchanged.
            if (selectedFileName == null)
                return;
            Path = selectedFileName;
        }

        protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
        {
            registrar.AddRule(() => Path, ValidatePath);
            registrar.AddRule(() => Password, ValidatePassword);
            registrar.AddRule(() => VerifiedPassword, ValidateVerifiedPassword);
        }

        private string ValidatePath(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "You must select a file to store the project template.";
            return null;
        }

        private string ValidatePassword(string value)
        {
            // With protection off, both password rules pass whatever was entered.
            if (!ShouldPasswordProtectFile)
                return null;
            // A password made only of whitespace counts as missing. Example: "   " returns the
            // error.
            string password = string.IsNullOrWhiteSpace(m_workFlowContext.Password) ? null : m_workFlowContext.Password;
            if (password == null)
                return "Please enter a password.";
            return null;
        }
        private string ValidateVerifiedPassword(string value)
        {
            if (!ShouldPasswordProtectFile)
                return null;
            // Both entries are normalized, so null and whitespace-only compare equal. Example:
            // "abc" against "abc " differs by the trailing space and returns the error.
            string password = string.IsNullOrWhiteSpace(m_workFlowContext.Password) ? null : m_workFlowContext.Password;
            string verifiedPassword = string.IsNullOrWhiteSpace(value) ? null : value;
            if (password != verifiedPassword)
                return "Please verify your password by entering it a second time.";
            return null;
        }
    }
}
