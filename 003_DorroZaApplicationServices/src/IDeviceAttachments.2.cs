using System;
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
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
