/*
 * Lists the files attached to the first selected device that has a chassis ID, and lets the user
 * import, export and remove them through commands or drag and drop. A selection change rebuilds
 * the Attachments collection from IDeviceAttachments. After that, the service's added and removed
 * events keep the list in step, but only when they concern the selected device. Imports and
 * removals go through the service and reach the list only through those events. Overwrites and
 * removals ask for confirmation, and failures are shown in message boxes rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.Behaviours;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using static System.String;
using Formatting = DorroZa.Common.Formatting;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments
{
    public class ViewModel : WeViewModelBase, IDropTarget, IDragSource, IViewModel
    {
        private readonly IDeviceAttachments m_deviceAttachments;
        private readonly IDialogService m_dialogService;
        private readonly IFileSystemService m_fileSystemService;
        /// <summary>
        /// Null when no selected node is a device with a chassis ID; CanImport is false then.
        /// </summary>
        private IDeviceNode m_selectedDevice;

        public ViewModel(ISelectionService selectionService, IDeviceAttachments deviceAttachments, IDialogService dialogService,
                         IFileSystemService fileSystemService)
        {
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (deviceAttachments == null) throw new ArgumentNullException(nameof(deviceAttachments));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (fileSystemService == null) throw new ArgumentNullException(nameof(fileSystemService));

            m_deviceAttachments = deviceAttachments;
            m_dialogService = dialogService;
            m_fileSystemService = fileSystemService;

            selectionService.SelectedNetworkNodesChanged += OnSelectionChanged;
            Import = new RelayCommand(DoImport, CanImport);
            RemoveSelected = new RelayCommand(DoRemoveSelected, CanRemoveSelected);
            Export = new RelayCommand(DoExport, CanExport);

            deviceAttachments.AttachmentAdded += OnAttachmentAdded;
            deviceAttachments.AttachmentRemoved += OnAttachmentRemoved;
        }

        public bool SelectedDeviceHasChassisId => m_selectedDevice?.ChassisId != null;

        private ObservableCollection<IAttachment> m_attachments = new ObservableCollection<IAttachment>();
        public ObservableCollection<IAttachment> Attachments
        {
            get { return m_attachments; }
            private set
            {
                if (Equals(m_attachments, value)) return;

                m_attachments = value;
                // DragData is computed from Attachments, so replacing the collection also signals
                // that the drag data has changed.
                RaisePropertyChanged(() => ((IDragSource)this).DragData);
                RaisePropertyChanged();
            }
        }

        private void OnAttachmentAdded(IDeviceNode device, ApplicationServices.Attachment attachment)
        {
            // Events for devices other than the selected one are ignored.
            if (device == m_selectedDevice)
                Attachments.Add(MakeAttachment(attachment));
        }

        private void OnAttachmentRemoved(IDeviceNode device, ApplicationServices.Attachment attachment)
        {
            if (device == m_selectedDevice)
            {
                // Matches on full path without regard to case; if nothing matches, the list is
                // left unchanged.
                IAttachment removeMe = Attachments.FirstOrDefault(a => string.Equals(a.ServiceDto.FullPath, attachment.FullPath, StringComparison.OrdinalIgnoreCase));
                if (removeMe != null)
                    Attachments.Remove(removeMe);
            }
        }

        public ICommand Import { get; }
        public ICommand Export { get; }
        public ICommand RemoveSelected { get; }

        private bool CanRemoveSelected() => Attachments.Any(a => a.IsSelected);

        private void DoRemoveSelected()
        {
            // Taken as an array first, because each successful removal raises AttachmentRemoved,
            // and that event changes Attachments while the loop runs.
            IAttachment[] attachmentsToRemove = Attachments.Where(a => a.IsSelected).ToArray();
            // The wording switches to plural for more than one attachment, and No is the default
            // button.
            MessageBoxResult confirmation = m_dialogService.MessageBox($"By removing the selected attachment{(attachmentsToRemove.Length > 1 ? "s" : "")}, {(attachmentsToRemove.Length > 1 ? "they are" : "it is")} erased and cannot be undone.\r\nDo you want to remove selected attachment{(attachmentsToRemove.Length > 1 ? "s" : "")}?", "Confirm",
                                                                       MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Exclamation);
            if (confirmation != MessageBoxResult.Yes) return;

            // Each removal is tried on its own, so one failure is reported and the rest still run.
            foreach (IAttachment attachment in attachmentsToRemove)
            {
                try
                {
                    m_deviceAttachments.Remove(m_selectedDevice, attachment.ServiceDto);
                }
                catch (Exception ex)
                {
                    m_dialogService.MessageBox($@"Failed to remove {attachment.Filename}: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private bool CanImport() => m_selectedDevice != null;

        private void DoImport()
        {
            string filePath = m_dialogService.OpenFileDialog();
            if (filePath == null) return;
            DoImportFiles(new[] { filePath });
        }

        private void OnSelectionChanged(IEnumerable<INetworkNode> @new)
        {
            // Nodes without a chassis ID are skipped. If two such devices are selected, only the
            // first one is shown.
            List<IDeviceNode> selectedDevices = @new.OfType<IDeviceNode>().Where(n => n.ChassisId != null).ToList();

            if (selectedDevices.Count > 0)
            {
                m_selectedDevice = selectedDevices[0];
                try
                {
                    Attachments = new ObservableCollection<IAttachment>(m_deviceAttachments.GetAttachments(m_selectedDevice).Select(MakeAttachment));
                }
                catch
                {
                    m_dialogService.MessageBox("Failed to read attachments.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                m_selectedDevice = null;
                Attachments = new ObservableCollection<IAttachment>();
            }
            // Raised in both branches because whether a device is selected may have changed.
            RaisePropertyChanged(() => SelectedDeviceHasChassisId);
        }

        /// <summary>
        /// Binds each view model to whatever device is selected at the time of the call.
        /// </summary>
        private Attachment MakeAttachment(ApplicationServices.Attachment serviceDto) => new Attachment(serviceDto, m_dialogService, m_selectedDevice);

        private void DoExport()
        {
            // Single is safe to call here only because CanExport requires exactly one selected
            // item.
            IAttachment selectedAttachment = Attachments.Single(a => a.IsSelected);

            string saveTo = m_dialogService.SaveFileDialog(fileName: selectedAttachment.Filename);
            if (saveTo == null) return;

            try
            {
                // Overwrite is allowed because the save dialog has already chosen the target path.
                m_fileSystemService.Copy(selectedAttachment.FullPath, saveTo, true);
            }
            catch (Exception ex)
            {
                m_dialogService.MessageBox($@"Failed to export {selectedAttachment.Filename}: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private bool CanExport() => Attachments.Count(a => a.IsSelected) == 1;

        bool IDropTarget.AcceptsDrop(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(DataFormats.FileDrop)) return false;

            string[] filePaths = (string[])dataObject.GetData(DataFormats.FileDrop);
            // The drop is accepted when at least one dropped path is an existing file.
            return filePaths.Any(filePath => m_fileSystemService.FileExists(filePath));
        }

        void IDropTarget.Drop(IDataObject dataObject)
        {
            var filePaths = (string[])dataObject.GetData(DataFormats.FileDrop);
            // Paths that are not existing files are dropped before import.
            DoImportFiles(filePaths.Where(filePath => m_fileSystemService.FileExists(filePath)).ToArray());
        }

        private void DoImportFiles([NotNull][ItemNotNull] string[] filePaths)
        {
            // Clashes are found by file name alone. For example, dropping C:\a\log.txt when the
            // device already has log.txt counts as a replacement.
            var attachmentsThatWillBeReplaced = filePaths.Select(Path.GetFileName).Where(fileName => m_deviceAttachments.HasAttachment(m_selectedDevice, fileName)).ToArray();
            if (attachmentsThatWillBeReplaced.Any())
            {
                MessageBoxResult confirmation = m_dialogService.MessageBox(attachmentsThatWillBeReplaced.Length == 1
                                                                               ? $"There is already an attachment with the name {attachmentsThatWillBeReplaced[0]}.\r\nWould you like to overwrite it?"
                                                                               : "The following attachments are already present:\r\n  * " + Join("\r\n  * ", attachmentsThatWillBeReplaced) + "\r\n\r\nWould you like to overwrite them?", "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question);
                // Declining cancels the whole import, including files that did not clash.
                if (confirmation != MessageBoxResult.Yes) return;
            }

            // One try block wraps the whole loop, so the first failure stops the remaining
            // imports.
            try
            {
                foreach (var filePath in filePaths)
                {
                    // The overwrite flag is checked again for each file just before its import.
                    m_deviceAttachments.Import(m_selectedDevice, filePath, m_deviceAttachments.HasAttachment(m_selectedDevice, Path.GetFileName(filePath)));
                }
            }
            catch (Exception ex)
            {
                m_dialogService.MessageBox($"Failed to import files: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        // IDragSource
        IDataObject IDragSource.DragData
        {
            get
            {
                string[] filePaths = Attachments.Where(a => a.IsSelected).Select(a => a.FullPath).ToArray();
                // Returning null means there is nothing to drag.
                if (filePaths.Length == 0) return null;

                return new DataObject(DataFormats.FileDrop, filePaths);
            }
        }
    }
}
