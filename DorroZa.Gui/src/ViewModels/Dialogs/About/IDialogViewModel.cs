/*
 * Read-only About dialog contract: display strings, a website URI with its label, the license as a
 * WPF FlowDocument, and one command for producing a support file.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.About
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        string VersionInfo { get; }
        string CompanyInfo { get; }
        string ProductInfo { get; }
        string CopyrightInfo { get; }
        string WebSiteLabel { get; }
        Uri WebSiteUri { get; }
        string GitVersion { get; }
        string PreRelease { get; }
        FlowDocument LicenseDocument { get; }

        ICommand GenerateSupportFile { get; }
    }
}
