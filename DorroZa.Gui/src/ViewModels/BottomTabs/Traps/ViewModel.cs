/*
 * Backs the traps tab: trap entries from the trap database are appended to an observable list on
 * the UI thread, and the user can select an entry, view its OID/value details, copy them to the
 * clipboard, export the list to CSV and clear it. Selecting an entry marks it in the list and,
 * when AutoPanOnClick is on, sends messages that select and pan to the device node with the same
 * IP address in the open project. Switching projects empties the list and the selection.
 * AutoScroll lives in the app settings and is saved on each change.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Services;
using System;
using DorroZa.ApplicationServices.Traps;
using DorroZa.DataAccess.Settings;
using DorroZa.Common;
using log4net;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Models;
using System.Runtime.CompilerServices;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Gui.Messages;
using DorroZa.ApplicationServices.Tagging;
using System.Windows;
using System.Text;

namespace DorroZa.Gui.ViewModels.BottomTabs.Traps
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// Rows shown in the trap list; the CanExecute of the export and clear commands depends on
        /// its count.
        /// </summary>
        public ObservableCollection<ITrapEntry> Database { get; } = 
            new ObservableCollection<ITrapEntry>();

        /// <summary>
        /// Project whose physical network is searched for device nodes by IP address; replaced
        /// whenever the open project changes.
        /// </summary>
        IProject m_project;
        readonly ISelectionService m_selectionService;
        readonly IMessenger m_messenger;
        readonly ILog m_log;
        readonly IAppSettingsService m_appSettingsService;
        readonly IAppSettings m_appSettings;
        readonly IDialogService m_dialogService;
        readonly ICsvIo m_csvIo;
        readonly IClipboardService m_clipboardService;

        public ViewModel(ISnmpTrapHost snmpTrapHost, 
            IUIThreadSynchronizer uiThreadSynchronizer,
            IAppSettings appSettings,
            IGlobalState globalState, 
            ISelectionService selectionService,
            IMessenger messenger,
            ILog log,
            IAppSettingsService appSettingsService,
            IDialogService dialogService,
            ICsvIo csvIo,
            ITrapDatabase trapDatabase,
            IClipboardService clipboardService)
        {
           
            if (snmpTrapHost == null) throw new ArgumentNullException(nameof(snmpTrapHost));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (appSettingsService == null) throw new ArgumentNullException(nameof(appSettingsService));
            if (dialogService == null)throw new ArgumentNullException(nameof(dialogService));
            if (csvIo == null) throw new ArgumentNullException(nameof(csvIo));
            if (trapDatabase == null) throw new ArgumentNullException(nameof(trapDatabase));
            if (clipboardService == null) throw new ArgumentNullException(nameof(clipboardService));
            m_selectionService = selectionService;
            m_messenger = messenger;
            m_log = log;
            m_appSettingsService = appSettingsService;
            m_dialogService = dialogService;
            m_csvIo = csvIo;
            m_clipboardService = clipboardService;
            m_appSettings = appSettings;

            // Each new trap is wrapped in a TrapEntry list item and added through CallAsync on the
            // UI thread synchronizer; the two command properties are raised again so bindings
            // fetch new commands whose CanExecute sees the new count.
            trapDatabase.TrapAdded += delegate (DorroZa.ApplicationServices.Traps.TrapEntry trapEntry)
            {
                uiThreadSynchronizer.CallAsync(() =>
                {
                    Database.Add(new TrapEntry(trapEntry));
                    RaisePropertyChanged(() => ExportTrapList);
                    RaisePropertyChanged(() => ClearTrapList);
                    RaisePropertyChanged(() => Database);
                }, false);
            };

            m_project = globalState.CurrentlyOpenProject;
            // On a project change the stored reference is replaced and the list and selection are
            // emptied.
            globalState.CurrentlyOpenProjectChanged += delegate (IProject project)
            {
                m_project = project;
                InternalClear();
            };
        }

        void InternalClear()
        {
            // Selection is reset first so SelectedEntry never refers to a row that is no longer in
            // Database.
            SelectedEntry = null;
            Database.Clear();
        }

        ITrapEntry m_selectedEntry = null;
        public ITrapEntry SelectedEntry
        {
            set
            {
                // Only a real change notifies; the command properties are raised too so bindings
                // receive new commands whose CanExecute reflects the new selection. The loop
                // compares by reference, so exactly the chosen entry, or none for null, ends up
                // with IsSelected true.
                if (m_selectedEntry != value)
                {
                    m_selectedEntry = value;
                    RaisePropertyChanged("SelectAndPanToSelectedNode");
                    RaisePropertyChanged("CopyDetails");
                    RaisePropertyChanged("SelectedOidValuePairs");
                    RaisePropertyChanged("SelectedEntry");
                    foreach (var entry in Database)
                    {
                        entry.IsSelected = (entry == value);
                    }


                    // With AutoPanOnClick on, the first device node whose IP address equals the
                    // entry's DeviceAddress is selected and panned to through two messenger
                    // messages; with no matching node nothing is sent.
                    if (AutoPanOnClick)
                    {
                        if (m_selectedEntry != null)
                        {
                            var node = m_project.PhysicalNetwork.Nodes
                                .OfType<IDeviceNode>()
                                .FirstOrDefault(n =>
                                    n.IPAddress.Equals(m_selectedEntry.DeviceAddress)
                                );
                            if (node != null)
                            {
                                m_messenger.Send(new SelectNodeMessage(node));
                                m_messenger.Send(new PanToNodeRequestMsg(node));
                            }
                        }
                    }
                }
            }
            get{return m_selectedEntry;}
        }

        bool m_autoPanOnClick;
        public bool AutoPanOnClick
        {
            set
            {
                if (m_autoPanOnClick == value)
                    return;
                m_autoPanOnClick = value;
                RaisePropertyChanged("AutoPanOnClick");
            }
            get
            {
                return m_autoPanOnClick;
            }
        }


        public IEnumerable<IOidValuePair> SelectedOidValuePairs
        {
            get
            {
                // With no selection the sequence is empty; each detail value is turned into text
                // with ToString. The sequence is lazy, so it reads whichever entry is selected
                // when it is enumerated.
                if(m_selectedEntry != null)
                {
                    foreach(var oidValuePair in
                        m_selectedEntry.Details.Select(
                            entry => new OidValuePair()
                            {
                                Oid = entry.Oid,
                                Value = entry.Value.ToString()
                            }))
                    {
                        yield return oidValuePair;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a .csv path starting in the user's personal documents folder and returns false
        /// if the dialog yields no name or the write fails; only a failed write shows a warning
        /// box. DoClearTrapList relies on the false result to skip clearing.
        /// </summary>
        bool Export()
        {
            String filename = m_dialogService.SaveFileDialog(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal), 
                    "", ".csv", "CSV|*.csv"
                
            );

            bool exportStatus = true;
            if (!String.IsNullOrEmpty(filename))
            {
                exportStatus = ExportToCSV(filename);

                if (exportStatus == false)
                {
                    m_dialogService.MessageBox("Failed to export to CSV.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        public  ICommand ExportTrapList
        {
            get
            {
                // A new command is built on each read, so raising ExportTrapList makes bindings
                // pick up a fresh CanExecute based on Database.Count.
                return new RelayCommand(() => DoExportTrapList(),
                    () => Database.Count > 0);
            }
        }
        void DoExportTrapList()
        {
            Export();
        }

        public ICommand ClearTrapList
        {
            get
            {
                return new RelayCommand(() => DoClearTrapList(), 
                    ()=> Database.Count > 0);
            }
        }
        void DoClearTrapList()
        {
             
            // Yes is the default; Yes exports first and aborts the clear if Export returns false
            // (dialog dismissed or write failed), No clears without exporting, and Cancel leaves
            // the list untouched.
            MessageBoxResult result = m_dialogService.MessageBox(
                "Would you like to export the list to CSV file before clearing?",
                "Question",
                MessageBoxButton.YesNoCancel,
                MessageBoxResult.Yes,
                MessageBoxImage.Question);


            if (result == MessageBoxResult.Cancel) return;
            if(result == MessageBoxResult.Yes)
            {
                if (Export() == false)
                    return;
            }


            InternalClear();
        }

        /// <summary>
        /// Wraps each OID/value pair as "(oid&lt;delimiter&gt;value)" and joins the pairs with the
        /// same delimiter; with "," and the pairs a/1 and b/2 the result is "(a,1),(b,2)". An empty
        /// list gives an empty string.
        /// </summary>
        string GetDetails(IEnumerable<OidTuple> list, string delimiter)
        {
            StringBuilder builder = new StringBuilder();
            int i = 0;
            foreach (string[] row in list.Select(
                entry => new string[]
                {
                        entry.Oid,
                        entry.Value.ToString()
                })
            )
            {
                if (i > 0) builder.Append(delimiter);
                builder.Append("(" + string.Join(delimiter, row) + ")");
                i++;
            }

            return builder.ToString();
        }

        bool ExportToCSV(String path)
        {
            bool status = true;
            try
            {
                // One header row of seven columns, then one row per entry with the fields in the
                // same order; Database.ToList() copies the entries before projection, and the
                // Details column packs all pairs into a single comma-joined field via GetDetails.
                m_csvIo.Export(path,
                    new string[]{
                    "Timestamp","DeviceAddress", "Hostname", "Label", "Location", "Severity",  "Details"
                    },
                    Database.ToList().Select(
                        entry => new string[]
                     {
                        entry.Timestamp,
                        entry.DeviceAddress.ToString(),
                        entry.Hostname,
                        entry.Label,
                        entry.Location,
                        entry.Severity.ToString(),
                        GetDetails(entry.Details.ToArray(), ",")
                     }
                    ));
            }
            catch (Exception)
            {
                // Any exception from the CSV writer becomes a false result, which Export reports
                // with a warning box.
                status = false;
            }

            return status;
        }


        public bool AutoScroll
        {
            get
            {
                return m_appSettings.AutoScroll;
            }
            set
            {
                // An unchanged value skips the save; if saving throws, the error is logged and the
                // notification still fires, so the in-memory setting keeps the new value.
                if (AutoScroll == value)
                    return;
                try
                {
                    m_appSettings.AutoScroll = value;
                    m_appSettingsService.Save(m_appSettings);
                }catch(Exception ex)
                {
                    m_log.Error("Failed to save app settings", ex);
                }
                RaisePropertyChanged("AutoScroll");
            }
        }

        public ICommand SelectAndPanToSelectedNode
        {
            get
            {
                return new RelayCommand(() => DoSelectAndPanToSelectedNode(), 
                    () => CanSelectAndPanToSelectedNode());
            }
        }

        /// <summary>
        /// Walks every node in the open project: a device whose IP address equals the selected
        /// entry's address is remembered, and every node that does not match loses the Selection
        /// tag. The remembered node then gets the tag and a pan request is sent. Unlike the
        /// AutoPanOnClick path, selection here is marked with a tag instead of a SelectNodeMessage.
        /// </summary>
        void DoSelectAndPanToSelectedNode()
        {
            IDeviceNode selectedNode = null;
            m_project.PhysicalNetwork.Nodes.ForEach(delegate (INetworkNode node)
            {
                var deviceNode = node as IDeviceNode;
                if (deviceNode != null && deviceNode.IPAddress.Equals(m_selectedEntry.DeviceAddress))
                {
                    selectedNode = deviceNode;
                }
                else
                {
                    var tagHolder = node.GetAttachedObject<ITagHolder>();
                    tagHolder.RemoveTag(CommonTags.Selection);
                }
            });

            if (selectedNode != null)
            {
                var tagHolder = selectedNode.GetAttachedObject<ITagHolder>();
                tagHolder.AddTag(CommonTags.Selection);

                
                m_messenger.Send(new PanToNodeRequestMsg(selectedNode));
            }


        }

        /// <summary>
        /// The command's Execute reads m_selectedEntry without checking it, so this guard is what
        /// keeps it non-null.
        /// </summary>
        bool CanSelectAndPanToSelectedNode()
        {
            return m_selectedEntry != null;
        }

        public ICommand CopyDetails
        {

            get
            {
                return new RelayCommand(() => DoCopyDetails(),
                    () => CanCopyDetails());
            }
        }

        void DoCopyDetails()
        {
            // Builds a multi-line text block with the header fields one per line, then each
            // OID/value pair indented four spaces as "oid = value", and puts it on the clipboard;
            // like the pan command, it is guarded by CanCopyDetails requiring a selection.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"Timestamp: {m_selectedEntry.Timestamp}");
            builder.AppendLine($"IP Address: {m_selectedEntry.DeviceAddress}");
            builder.AppendLine($"Hostname: {m_selectedEntry.Hostname}");
            builder.AppendLine($"Location: {m_selectedEntry.Location}");
            builder.AppendLine($"Label: {m_selectedEntry.Label}");
            builder.AppendLine("Details:");

            foreach(var oidValuePair in SelectedOidValuePairs)
            {
                builder.AppendLine($"    {oidValuePair.Oid} = {oidValuePair.Value}");
            }

            m_clipboardService.SetText(builder.ToString());
        }

        bool CanCopyDetails()
        {
            return m_selectedEntry != null;
        }

    }
}
