/*
 * Builds a preview from a report definition and its generation result.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    using global::DorroZa.Reports;

    public interface IPreviewDialogViewModelFactory
    {
        IPreviewDialogViewModel Create(IReport report, IReportResult reportResult);
    }
}
