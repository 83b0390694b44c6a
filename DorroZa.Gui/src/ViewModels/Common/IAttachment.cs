/*
 * Represents one attachment file by its name, type and full path, with a selection flag, the
 * service object behind it and an open command.
 */
using System.Windows.Input;
using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface IAttachment
    {
        string Filename { get; }

        string Type { get; }

        string FullPath { get; }

        bool IsSelected { get; set; }

        Attachment ServiceDto { get; }

        ICommand Open { get; }
    }
}
