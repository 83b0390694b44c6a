/*
 * Runs a report and shows it modally, with a flag for saving a copy to the project attachments.
 */
using DorroZa.Reports;

namespace DorroZa.Gui
{
    public interface IReportViewer
    {
        void RunAndShowModal(IReport report, bool saveCopyToProjectAttachments);
    }
}
