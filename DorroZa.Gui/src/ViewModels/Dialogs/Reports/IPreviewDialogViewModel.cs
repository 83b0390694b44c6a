/*
 * Report preview dialog exposing a DevExpress report and a title; DialogWasLoaded pairs with the
 * DialogLoaded event.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    using DevExpress.XtraReports;

    public interface IPreviewDialogViewModel : IDialogViewModelBase
    {
        IReport ReportDocumentSource { get; }
        void DialogWasLoaded();
        
        event System.Action DialogLoaded;
        string Title { get; }
    }
}
