/*
 * Plain holder pairing an issue code with its message text.
 */
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Commands;

namespace DorroZa.Gui.ViewModels.Common
{
    public class Issue
    {
        public IssueCode Code { get; set; }
        public string Message { get; set; }
    }
}
