using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Static attachments to devices in the network
    /// </summary>
    public class DeviceAttachments : IDeviceAttachments
    {
        private readonly IFileSystemService m_fileSystemService;
        private readonly IShellOperations m_shellOperations;
        private readonly ILog m_log;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAttachments" /> class.
        /// </summary>
        /// <param name="fileSystemService">File system service.</param>
        /// <param name="shellOperations">Operations on the user's shell.</param>
        /// <param name="log">Logging facility.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="fileSystemService" />,
        /// <paramref name="shellOperations" />, or <paramref name="log" /> are null.
        /// </exception>
        public DeviceAttachments(IFileSystemService fileSystemService, IShellOperations shellOperations, ILog log)
        {
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (shellOperations == null) throw new ArgumentNullException("shellOperations");
            if (log == null) throw new ArgumentNullException("log");

            m_fileSystemService = fileSystemService;
            m_shellOperations = shellOperations;
            m_log = log;
        }

        /// <summary>
        /// Invoked whenever an attachment is added for a particular device.
        /// </summary>
        public event Action<IDeviceNode, Attachment> AttachmentAdded;

        /// <summary>
        /// Invoked whenever an attachment is removed for a particular device.
        /// </summary>
        public event Action<IDeviceNode, Attachment> AttachmentRemoved;

        /// <summary>
        /// Get the attachments for a given device
        /// </summary>
        /// <param name="deviceNode">The device to seek attachments for.</param>
        /// <returns>The attachments for the device, or an empty collection if there are none.</returns>
        public IEnumerable<Attachment> GetAttachments(IDeviceNode deviceNode)
        {
            try
            {
                // A device with no attachment directory yet simply has no attachments, so this
                // returns an empty result instead of failing.
                if (!m_fileSystemService.DirectoryExists(deviceNode.Network.Project.GetAttachmentDirectory(deviceNode)))
                {
                    return new Attachment[] { };
                }

                // The result is lazy: enumeration, and the deletion of temporary files, happen
                // only when the caller iterates, so errors at that point escape this try block.
                return CleanOutTempFiles(m_fileSystemService
                    .EnumerateFiles(deviceNode.Network.Project.GetAttachmentDirectory(deviceNode))
                    .Select(MakeDeviceAttachment));
            }
            catch (Exception e)
            {
                m_log.Error("Failed to scan for attachments", e);
                throw;
            }
        }

        private IEnumerable<Attachment> CleanOutTempFiles(IEnumerable<Attachment> deviceAttachments)
        {
            // Filters files while enumerating and deletes temporary ones as a side effect, so
            // merely listing attachments can remove files from disk.
            foreach (Attachment attachment in deviceAttachments)
            {
                if (IsWordTemporaryFile(attachment.FullPath))
                {
                    // A failed delete is logged and the file is still hidden from the result, so
                    // it never appears as an attachment.
                    TryDeleteFile(attachment.FullPath);
                }
                else
                {
                    yield return attachment;
                }
            }
        }

        private void TryDeleteFile(string path)
        {
            try
            {
                // Failures are swallowed after logging so one undeletable temporary file does not
                // abort the whole listing.
                m_fileSystemService.DeleteFile(path);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Failed to delete device attachment temporary file {0}: {1}", path, ex);
            }
        }

        private static bool IsWordTemporaryFile(string filePath)
        {
            string name = Path.GetFileName(filePath);
            // Any file whose name begins with "~" is treated as a temporary file, such as the lock
            // file a word processor leaves beside an open document.
            return name != null && name.StartsWith("~");
        }

        private Attachment MakeDeviceAttachment(string filePath)
        {
            return new Attachment(filePath, m_shellOperations.GetFileTypeDescription(filePath), m_shellOperations);
        }

        /// <summary>
        /// Import an existing file and attach it to the given device.
        /// </summary>
        /// <param name="deviceNode">The device node to attach the file to.</param>
        /// <param name="filePath">Full path to the file to attach.</param>
        /// <param name="overWrite">
        /// Whether to overwrite the attachment if we already have another with the
        /// same name.
        /// </param>
        /// <returns>The device attachment</returns>
        public Attachment Import(IDeviceNode deviceNode, string filePath, bool overWrite)
        {
            try
            {
                string attachmentDirectory = deviceNode.Network.Project.GetAttachmentDirectory(deviceNode);
                // Only the file name of the source is kept, so importing "C:\a\x.pdf" stores it as
                // "x.pdf" under the device's attachment directory.
                string deviceAttachmentPath = Path.Combine(attachmentDirectory, Path.GetFileName(filePath));

                // Checked before anything is created or copied, so a refused import leaves the
                // disk and project untouched.
                if (!overWrite && m_fileSystemService.FileExists(deviceAttachmentPath))
                {
                    throw new AttachmentExistsException();
                }

                if (!m_fileSystemService.DirectoryExists(attachmentDirectory))
                {
                    m_fileSystemService.CreateDirectory(attachmentDirectory);
                }

                // Passing the overwrite flag to the copy as well lets an existing file be replaced
                // only when the caller asked for it.
                m_fileSystemService.Copy(filePath, deviceAttachmentPath, overWrite);

                // The project is marked dirty only after the copy succeeds, so a failed copy does
                // not flag unsaved changes.
                deviceNode.Network.Project.IsDirty = true;

                Attachment attachment = MakeDeviceAttachment(deviceAttachmentPath);

                // Copied to a local first so a handler unsubscribing on another thread cannot null
                // the event between the check and the call.
                var attachmentAdded = AttachmentAdded;
                if (attachmentAdded != null)
                {
                    attachmentAdded(deviceNode, attachment);
                }

                return attachment;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Failed to import attachment file {0}: {1}", filePath, e);
                throw;
            }
        }

        /// <summary>
        /// Delete the given attachment from a device.
        /// </summary>
        /// <param name="deviceNode">The device owning the attachment.</param>
        /// <param name="attachment">The attachment to remove.</param>
        public void Remove(IDeviceNode deviceNode, Attachment attachment)
        {
            try
            {
                // The file is deleted before listeners are told, so handlers of AttachmentRemoved
                // see the file already gone.
                m_fileSystemService.DeleteFile(attachment.FullPath);

                deviceNode.Network.Project.IsDirty = true;

                var attachmentRemoved = AttachmentRemoved;
                if (attachmentRemoved != null)
                {
                    attachmentRemoved(deviceNode, attachment);
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Failed to delete attachment file {0}: {1}", attachment.FullPath, e);
                throw;
            }
        }

        /// <summary>
        /// Return whether there is an attachment with the given file name on the given device.
        /// </summary>
        /// <param name="deviceNode">The device on which to look for the attachment.</param>
        /// <param name="fileName">The filename of the attachment.</param>
        /// <returns>Whether the given device node has an attachment with that filename.</returns>
        public bool HasAttachment(IDeviceNode deviceNode, string fileName)
        {
            // Only checks the disk; a temporary file starting with "~" would still count here
            // although the listing hides it.
            string fullPath = Path.Combine(deviceNode.Network.Project.GetAttachmentDirectory(deviceNode), fileName);
            return m_fileSystemService.FileExists(fullPath);
        }
    }
}
