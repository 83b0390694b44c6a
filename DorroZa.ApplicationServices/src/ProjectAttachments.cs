/*
 * Manages a project's attachments as files in its ProjectAttachmentsDirectory, going through
 * IFileSystemService for file access. GetAttachments lists the files as Attachment objects and
 * deletes names starting with '~' as the list is read. Import copies a file in and Remove deletes
 * one; both mark the project dirty and raise the matching event only after the file operation
 * returns. Errors in these three methods are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using DorroZa.Common;
using DorroZa.Models;

namespace DorroZa.ApplicationServices
{
    public class ProjectAttachments : IProjectAttachments
    {
        private readonly IFileSystemService m_fileSystemService;
        private readonly IShellOperations m_shellOperations;
        private readonly ILog m_log;

        public ProjectAttachments(IFileSystemService fileSystemService, IShellOperations shellOperations, ILog log)
        {
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (shellOperations == null) throw new ArgumentNullException("shellOperations");
            if (log == null) throw new ArgumentNullException("log");
            m_fileSystemService = fileSystemService;
            m_shellOperations = shellOperations;
            m_log = log;
        }

        public event Action<IProject, Attachment> AttachmentAdded;

        public event Action<IProject, Attachment> AttachmentRemoved;

        public IEnumerable<Attachment> GetAttachments(IProject project)
        {
            try
            {
                // A missing directory means no attachments yet; only Import creates it.
                if (!m_fileSystemService.DirectoryExists(project.ProjectAttachmentsDirectory))
                {
                    return new Attachment[0];
                }
                // The result is lazy. Temporary files are deleted and file type descriptions
                // looked up only as the caller enumerates it, and each enumeration repeats this
                // work.
                return CleanOutTempFiles(m_fileSystemService.EnumerateFiles(project.ProjectAttachmentsDirectory).Select(MakeProjectAttachment));
            }
            catch (Exception ex)
            {
                m_log.Error("Failed to scan for attachments", ex);
                throw;
            }
        }

        private IEnumerable<Attachment> CleanOutTempFiles(IEnumerable<Attachment> projectAttachments)
        {
            foreach (Attachment attachment in projectAttachments)
            {
                // Temporary files are dropped from the result whether or not the delete succeeds.
                if (IsWordTemporaryFile(attachment.FullPath))
                {
                    TryDeleteFile(attachment.FullPath);
                    continue;
                }
                yield return attachment;
            }
        }

        private void TryDeleteFile(string path)
        {
            try
            {
                m_fileSystemService.DeleteFile(path);
            }
            catch (Exception ex)
            {
                // A failed delete is only logged, so one file that cannot be deleted does not stop
                // the listing.
                m_log.ErrorFormat("Failed to delete project attachment temporary file {0}: {1}", path, ex);
            }
        }

        private static bool IsWordTemporaryFile(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            // Any file name starting with '~' matches, for example '~$report.docx'.
            return fileName != null && fileName.StartsWith("~");
        }

        private Attachment MakeProjectAttachment(string filePath)
        {
            return new Attachment(filePath, m_shellOperations.GetFileTypeDescription(filePath), m_shellOperations);
        }

        public Attachment Import(IProject project, string filePath, bool overWrite)
        {
            try
            {
                // The attachment keeps the source's file name: importing a path ending in plan.pdf
                // targets plan.pdf in the attachments directory.
                string target = Path.Combine(project.ProjectAttachmentsDirectory, Path.GetFileName(filePath));
                // Existence is checked before the directory is created. With overWrite false, an
                // existing file raises AttachmentExistsException, which the catch below also logs
                // before rethrowing.
                if (!overWrite && m_fileSystemService.FileExists(target))
                {
                    throw new AttachmentExistsException();
                }
                if (!m_fileSystemService.DirectoryExists(project.ProjectAttachmentsDirectory))
                {
                    m_fileSystemService.CreateDirectory(project.ProjectAttachmentsDirectory);
                }
                // overWrite is passed through, so with true an existing attachment of the same
                // name is replaced.
                m_fileSystemService.Copy(filePath, target, overWrite);

                // Set only after the copy returns, so a failed copy leaves IsDirty untouched.
                project.IsDirty = true;

                Attachment projectAttachment = MakeProjectAttachment(target);
                // The new attachment is built from the target path, not the source.
                if (AttachmentAdded != null) AttachmentAdded(project, projectAttachment);
                return projectAttachment;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Failed to import project attachment file {0}: {1}", filePath, ex);
                throw;
            }
        }

        public void Remove(IProject project, Attachment attachment)
        {
            try
            {
                // If the delete throws, the project is not marked dirty and no event is raised.
                m_fileSystemService.DeleteFile(attachment.FullPath);

                project.IsDirty = true;

                if (AttachmentRemoved != null) AttachmentRemoved(project, attachment);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Failed to delete project attachment file {0}: {1}", attachment.FullPath, ex);
                throw;
            }
        }

        public bool HasAttachment(IProject project, string fileName)
        {
            // Unlike the other members, this check neither catches nor logs, and it applies no '~'
            // filter, so it also reports temporary files.
            string path = Path.Combine(project.ProjectAttachmentsDirectory, fileName);
            return m_fileSystemService.FileExists(path);
        }
    }
}
