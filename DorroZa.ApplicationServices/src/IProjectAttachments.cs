/*
 * Declares per-project attachments: list them, import a file with an overwrite flag, remove one,
 * and check for one by file name. Events are declared for added and removed attachments.
 */
using System;
using System.Collections.Generic;
using DorroZa.Models;

namespace DorroZa.ApplicationServices
{
    public interface IProjectAttachments
    {
        IEnumerable<Attachment> GetAttachments(IProject project);
        Attachment Import(IProject project, string filePath, bool overWrite);
        void Remove(IProject project, Attachment attachment);
        bool HasAttachment(IProject project, string fileName);

        event Action<IProject, Attachment> AttachmentAdded;
        event Action<IProject, Attachment> AttachmentRemoved;
    }
}
