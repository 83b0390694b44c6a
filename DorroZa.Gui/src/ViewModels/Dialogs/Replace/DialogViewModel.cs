/*
 * Drives the dialog that replaces one device node with another by restoring a configuration
 * backup. At construction it lists the original node's backups. If any exist, it compares the
 * firmware version parsed from the first backup with the new node's version and stores at most one
 * warning text. Apply asks for confirmation when a warning is present, runs a ReplaceCommand with
 * that first backup through the command runner, reports failures in a message box and closes the
 * dialog. Visibility properties switch the view between a missing-backup notice and the action
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.Dialogs.Replace
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        private readonly IService m_backupService;
        private readonly ILog m_log;
        private readonly IDeviceScanner m_deviceScanner;
        private readonly IDialogService m_dialogService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        /// <summary>
        /// Backups of the original node, fixed in the constructor; the first entry is both the
        /// source of the firmware comparison and the configuration that Apply restores.
        /// </summary>
        private readonly IList<ConfigurationInfo> m_configurations;

        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="originalNode"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="newNode"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="backupService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="log"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="deviceScanner"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="configurationBackupParser"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="dialogService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="commandRunnerService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="deviceReferenceFactory"/> is <c>null</c>.</para>
        /// </exception>
        public DialogViewModel(IVendorDeviceNode originalNode, IVendorDeviceNode newNode, IService backupService,
            ILog log, IDeviceScanner deviceScanner, IConfigurationBackupParser configurationBackupParser,
            IDialogService dialogService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (originalNode == null) throw new ArgumentNullException(nameof(originalNode));
            if (newNode == null) throw new ArgumentNullException(nameof(newNode));
            if (backupService == null) throw new ArgumentNullException(nameof(backupService));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (deviceScanner == null) throw new ArgumentNullException(nameof(deviceScanner));
            if (configurationBackupParser == null) throw new ArgumentNullException(nameof(configurationBackupParser));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
            if (deviceReferenceFactory == null) throw new ArgumentNullException(nameof(deviceReferenceFactory));

            OriginalNode = originalNode;
            NewNode = newNode;
            m_backupService = backupService;
            m_log = log;
            m_deviceScanner = deviceScanner;
            m_dialogService = dialogService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;

            // ToList runs the enumeration once, so later Any checks and indexing do not query the
            // backup service again.
            m_configurations = backupService.Enumerate(m_deviceReferenceFactory.Create(originalNode)).ToList();

            // With no backups no warning is computed, so FwMismatch stays false and Apply only
            // closes the dialog.
            if (m_configurations.Any())
            {
                // An unknown or invalid firmware on the new device is itself a warning, and the
                // backup is then not parsed at all.
                if (newNode.FirmwareVersion == null || !newNode.FirmwareVersion.IsValid)
                {
                    FwMismatchWarning = "Firmware version of new device is not known.";
                }
                else
                {
                    try
                    {
                        var oldFw = configurationBackupParser.GetFirmwareVersion(m_configurations[0]);
                        if (oldFw == null || !oldFw.IsValid)
                        {
                            FwMismatchWarning = "Firmware version of old device is not known.";
                        }
                        else
                        {
                            // Checks run in order and only the first one that fails sets a
                            // warning. With a backup at 3.2.5: new 4.2.5 fails on the major
                            // number; new 3.4.5 differs by two minor versions; new 3.3.7 differs
                            // by two patches. A newer device such as 3.2.6 passes all three
                            // distance checks and reaches the final ordering check. Patch distance
                            // is compared even across minor versions, so a 3.2.9 backup against a
                            // new 3.3.0 warns.
                            if (newNode.FirmwareVersion.Major != oldFw.Major)
                                FwMismatchWarning = "Backup and new device does not target the same platform generation.";
                            else if (Math.Abs(newNode.FirmwareVersion.Minor - oldFw.Minor) > 1)
                                FwMismatchWarning = "Backup and new device differs more than one feature release version.";
                            else if (Math.Abs(newNode.FirmwareVersion.Patch - oldFw.Patch) > 1)
                                FwMismatchWarning = "Backup and new device differs more than one patch release version.";
                            else if (oldFw.CompareTo(newNode.FirmwareVersion) < 0)
                                FwMismatchWarning = "Backup is older than current firmware.";
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse failure is only logged; the warning stays null, so Apply
                        // proceeds without asking for confirmation.
                        m_log.Error("Failed to determine FW version of config backup file.", e);
                    }
                }
            }
        }

        public IVendorDeviceNode OriginalNode { get; }
        public string OriginalNodeId => IdLabel(OriginalNode);
        /// <summary>
        /// Hidden rather than Collapsed, so the notice keeps its layout space when backups exist.
        /// </summary>
        public Visibility ConfigurationMissingVisibility => m_configurations.Any() ? Visibility.Hidden : Visibility.Visible;
        public bool HasConfigurations => m_configurations.Any();
        /// <summary>
        /// Always the opposite of ConfigurationMissingVisibility: the action list shows only when
        /// backups exist.
        /// </summary>
        public Visibility ActionListVisibility => ConfigurationMissingVisibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;

        public IVendorDeviceNode NewNode { get; }
        public string NewNodeId => IdLabel(NewNode);

        public ICommand Apply => new RelayCommand(DoApply);

        private void DoApply()
        {
            // Any non-null warning triggers the prompt; an answer other than Yes returns here
            // without closing the dialog.
            if (FwMismatch)
            {
                var decision = m_dialogService.MessageBox("Do you want to continue, despite the firmware version mismatch?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (decision != MessageBoxResult.Yes)
                    // Don't continue
                    return;
            }
            
            if (m_configurations.Any())
            {
                // Only the first backup, in the order returned by the backup service, is restored.
                var configuration = m_configurations[0];
                
                try
                {
                    // The command runner is given the new node together with a command carrying
                    // both nodes, the chosen backup and the services it needs.
                    m_commandRunnerService.RunCommand(NewNode, new ReplaceCommand(OriginalNode, NewNode, configuration, m_backupService, m_log, m_deviceScanner, m_deviceReferenceFactory));
                }
                catch (Exception ex)
                {
                    this.m_log.Error("Failed to execute replace command", ex);
                    var exception = ex.UnpackSingleAggregatedOrSelf();
                    m_dialogService.MessageBox($"Failed to execute the replace command: {exception.Message}",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            // Reached after success, after a reported failure and when no backups exist, so the
            // dialog closes in each of these cases.
            CloseDialog.Execute(null);
        }

        /// <summary>
        /// Builds the display label as hostname, then "@" and location only when a location is set,
        /// then address and chassis id. Hostname sw1 at location rack2 gives "sw1@rack2,
        /// &lt;address&gt; (&lt;chassis id&gt;)"; with no location it gives "sw1, &lt;address&gt;
        /// (&lt;chassis id&gt;)".
        /// </summary>
        private static string IdLabel(IVendorDeviceNode node)
        {
           return $"{node.Hostname}{(string.IsNullOrEmpty(node.Location) ? "" : "@")}{node.Location}, {node.IPAddress} ({node.ChassisId})";
        }

        /// <summary>
        /// True if firmwares are not deemed compatible 
        /// </summary>
        public bool FwMismatch => FwMismatchWarning != null;

        /// <summary>
        /// Null if firmwares are deemed compatible 
        /// </summary>
        public string FwMismatchWarning { get; }
    }
}
