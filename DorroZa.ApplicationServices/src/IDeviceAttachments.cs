using System;
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    #region Attachment class

    /// <summary>
    /// Device attachment file
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Fixed at construction; an attachment always refers to the same file path for its
        /// lifetime.
        /// </summary>
        private readonly string m_fullPath;
        /// <summary>
        /// Kept so that opening the file is delegated to the shell service rather than done
        /// directly.
        /// </summary>
        private readonly Common.IShellOperations m_shellOperations;

        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment" /> class.
        /// </summary>
        /// <param name="fullPath">The full path to the attachment file</param>
        /// <param name="type">The type of the attachment</param>
        /// <param name="shellOperations">Service to perform operations on the shell.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when either <paramref name="fullPath" />, <paramref name="type" />,
        /// or <paramref name="shellOperations" /> is null.
        /// </exception>
        public Attachment(string fullPath, string type, Common.IShellOperations shellOperations)
        {
            if (fullPath == null) throw new System.ArgumentNullException("fullPath");
            if (type == null) throw new System.ArgumentNullException("type");
            if (shellOperations == null) throw new System.ArgumentNullException("shellOperations");

            m_fullPath = fullPath;
            // The type is a display description supplied by the caller and is never null once
            // constructed.
            Type = type;
            m_shellOperations = shellOperations;
        }

        /// <summary>
        /// Gets the type of the attachment.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the full path to the attachment.
        /// </summary>
        public string FullPath
        {
            get { return m_fullPath; }
        }

        /// <summary>
        /// Open the attachment.
        /// </summary>
        public void Open()
        {
            // Opening is delegated to the shell service; what happens for a missing or locked file
            // depends on that service.
            m_shellOperations.OpenFile(m_fullPath);
        }
    }
    #endregion

    #region AttachmentExistsException class

    /// <summary>
    /// Exception thrown when an attachment already exists when importing another one with
    /// the same name.
    /// </summary>
    public class AttachmentExistsException : Exception
    {
    }
    #endregion

    /// <summary>
    /// Files attached to a device node, with events raised when attachments are added or removed.
    /// </summary>
    public interface IDeviceAttachments
    {
        IEnumerable<Attachment> GetAttachments(IDeviceNode deviceNode);
        /// <summary>
        /// The overWrite flag decides what happens when a file of the same name is already
        /// attached.
        /// </summary>
        Attachment Import(IDeviceNode deviceNode, string filePath, bool overWrite);
        void Remove(IDeviceNode deviceNode, Attachment attachment);
        bool HasAttachment(IDeviceNode deviceNode, string fileName);

        event Action<IDeviceNode, Attachment> AttachmentAdded;
        event Action<IDeviceNode, Attachment> AttachmentRemoved;
    }
}
