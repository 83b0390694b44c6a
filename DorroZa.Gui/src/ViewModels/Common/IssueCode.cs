/*
 * Lists issue levels. With no explicit values they run from 0 for NoIssue to 3 for Error.
 */
namespace DorroZa.Gui.ViewModels.Common
{
    public enum IssueCode
    {
        NoIssue,
        Information,
        Warning,
        Error
    }
}
