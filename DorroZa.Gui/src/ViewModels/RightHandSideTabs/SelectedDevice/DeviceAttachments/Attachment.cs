/*
 * Extends AttachmentBase with the device an attachment belongs to, so that a successful open marks
 * that device's project as dirty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments
{
    public class Attachment : AttachmentBase
    {
        private readonly INetworkNode m_device;

        public Attachment(ApplicationServices.Attachment attachment, IDialogService dialogService,
                          INetworkNode device) : base(attachment, dialogService)
        {
            // Null is rejected because OnSuccessfulOpen dereferences the device.
            if (device == null) throw new ArgumentNullException("device");

            m_device = device;
        }

        protected override void OnSuccessfulOpen() => m_device.Network.Project.IsDirty = true;
    }
}
