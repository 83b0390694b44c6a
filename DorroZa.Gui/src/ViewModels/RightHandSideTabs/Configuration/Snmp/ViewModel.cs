/*
 * Stages SNMP settings and pushes them to a list of devices. Each community and trap-host value
 * has its own enable flag. Fill copies the enabled, non-null staged values onto every node in
 * List. Apply checks the chosen nodes, asks for confirmation, then writes each node's own values
 * to its device. Nodes wait in m_queuedNodes, and the next one starts only from the previous
 * write's success or failure callback or its catch block, with List.IsBusy set until the queue
 * empties. Opening another project clears the list, and the indexer gives per-field validation
 * messages to the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Snmp;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    using Configuration = DorroZa.Services.TaldeVik.Snmp.Configuration;

    /// <summary>
    /// Implements IDataErrorInfo so bound fields can show the indexer's messages; each value setter
    /// raises "Item" so those messages are fetched again.
    /// </summary>
    public class ViewModel : WeViewModelBase, IDataErrorInfo, IViewModel
    {
        /// <summary>
        /// Staged values typed in the panel; they reach nodes only through DoFill, and Apply never
        /// reads them directly.
        /// </summary>
        private string m_readCommunity;
        private string m_writeCommunity;
        private string m_trapCommunity;
        private string m_trapHost1;
        private string m_trapHost2;
        private string m_trapHost3;
        private readonly ISnmpService m_snmpService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        /// <summary>
        /// Zero selects the enable panel; see SnmpEnabled.
        /// </summary>
        private int m_selectedPanelIndex;
        private bool m_applyToProject;

        /// <summary>
        /// Nodes still waiting to be written in the current Apply run; CommandApply fills it and
        /// ProceedWithNextNodeCommand removes one per finished write.
        /// </summary>
        private readonly Queue<IDeviceViewModel> m_queuedNodes = new Queue<IDeviceViewModel>();

        public ViewModel(IList listModel, IDialogService dialogService, IGlobalState globalState, ISnmpService snmpService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            // Every dependency is required; a null one fails construction before any field is set
            // or any event is subscribed.
            if (listModel == null) throw new ArgumentNullException("listModel");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (snmpService == null) throw new ArgumentNullException("snmpService");
            if (commandRunnerService == null) throw new ArgumentNullException("commandRunnerService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
            List = listModel;
            m_dialogService = dialogService;
            m_snmpService = snmpService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            // Switching the open project empties the node list through OnProjectChanged.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // Default parameter setup
            ReadCommunity = "";
            WriteCommunity = "";
            TrapCommunity = "";
            TrapHost1 = "";
            TrapHost2 = "";
            TrapHost3 = "";
            // The flags already default to false, so these setters return at once; with every flag
            // off, CanFill is false until the user enables a field.
            IsReadCommunityEnabled = false;
            IsWriteCommunityEnabled = false;
            IsTrapCommunityEnabled = false;
            IsTrapHost1Enabled = false;
            IsTrapHost2Enabled = false;
            IsTrapHost3Enabled = false;
            IsSnmpEnabled = false;
        }

        #region SetSnmpConfig

        /// <summary>
        /// Holds the nodes that Fill edits and Apply writes; its IsBusy flag marks a running Apply
        /// and disables Apply, Add and Remove.
        /// </summary>
        public IList List { get; }
        /// <summary>
        /// Shows the confirmation and warning prompts in CommandApply.
        /// </summary>
        readonly IDialogService m_dialogService;

        /// <summary>
        /// Index 0 means enable and any other index means disable; DoFill copies this onto nodes
        /// only when IsSnmpEnabled is set.
        /// </summary>
        public bool SnmpEnabled { get { return SelectedPanelIndex == 0; } }

        public int SelectedPanelIndex
        {
            get { return m_selectedPanelIndex; }
            set
            {
                if (m_selectedPanelIndex == value) return;
                m_selectedPanelIndex = value;

                // SnmpEnabled is computed from the index, so its binding must be told; raising
                // "Fill" makes the view read a new Fill command and check CanFill again.
                RaisePropertyChanged("SnmpEnabled");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("SelectedPanelIndex");
                RaisePropertyChanged(() => SelectedPanelIndex);
            }
        }

        public string ReadCommunity
        {
            get { return m_readCommunity; }
            set
            {
                // Ordinal comparison, so a change of letter case alone still counts as a change
                // and raises notifications.
                if (String.Equals(m_readCommunity, value, StringComparison.Ordinal)) return;
                m_readCommunity = value;

                // "Item" is the change name for the indexer, so the view asks this[...] again and
                // refreshes the field's validation message.
                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("ReadCommunity");
                RaisePropertyChanged(() => ReadCommunity);
            }
        }

        public string WriteCommunity
        {
            get { return m_writeCommunity; }
            set
            {
                if (String.Equals(m_writeCommunity, value, StringComparison.Ordinal)) return;
                m_writeCommunity = value;

                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("WriteCommunity");
                RaisePropertyChanged(() => WriteCommunity);
            }
        }

        public string TrapCommunity
        {
            get { return m_trapCommunity; }
            set
            {
                if (String.Equals(m_trapCommunity, value, StringComparison.Ordinal)) return;
                m_trapCommunity = value;

                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("TrapCommunity");
                RaisePropertyChanged(() => TrapCommunity);
            }
        }

        public string TrapHost1
        {
            get { return m_trapHost1; }
            set
            {
                if (String.Equals(m_trapHost1, value, StringComparison.Ordinal)) return;
                m_trapHost1 = value;

                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("TrapHost1");
                RaisePropertyChanged(() => TrapHost1);
            }
        }

        public string TrapHost2
        {
            get { return m_trapHost2; }
            set
            {
                if (String.Equals(m_trapHost2, value, StringComparison.Ordinal)) return;
                m_trapHost2 = value;

                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("TrapHost2");
                RaisePropertyChanged(() => TrapHost2);
            }
        }

        public string TrapHost3
        {
            get { return m_trapHost3; }
            set
            {
                if (String.Equals(m_trapHost3, value, StringComparison.Ordinal)) return;
                m_trapHost3 = value;

                RaisePropertyChanged("Item");
                RaisePropertyChanged("Fill");

                RaisePropertyChanged("TrapHost3");
                RaisePropertyChanged(() => TrapHost3);
            }
        }

        /// <summary>
        /// The new project is not used; nodes belonging to the previous project are dropped.
        /// </summary>
        private void OnProjectChanged(IProject newProject)
        {
            List.DoClear();
        }

        /// <summary>
        /// A new RelayCommand is built on every read, and its CanExecute checks the list's current
        /// state.
        /// </summary>
        public ICommand AddSelected
        {
            get { return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(CommandAddSelected, CommandAddSelectedCanExecute); }
        }

        private void CommandAddSelected()
        {
            List.AddSelectedNodesToSelection();
        }

        private bool CommandAddSelectedCanExecute()
        {
            // Disabled while List.IsBusy, which Apply keeps set for its whole run.
            return List.CanAddSelectedNodesToSelection() && !List.IsBusy;
        }

        public ICommand Remove
        {
            get { return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(CommandRemove, CommandRemoveCanExecute); }
        }

        private void CommandRemove()
        {
            List.DoRemove();
        }

        private bool CommandRemoveCanExecute()
        {
            // Needs a selection as well as nodes, since DoRemove works on selected items.
            return List.Nodes.Count > 0 && !List.IsBusy && List.SelectedItems.Any();
        }

        public ICommand Clear
        {
            get { return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(CommandClear, CommandClearCanExecute); }
        }

        private void CommandClear()
        {
            List.DoClear();
        }

        private bool CommandClearCanExecute()
        {
            // Unlike Add and Remove, Clear does not check IsBusy.
            return List.Nodes.Count > 0;
        }

        public ICommand Fill
        {
            get { return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(DoFill, CanFill); }
        }

        /// <summary>
        /// Copies each enabled, non-null staged value onto every listed node, not only the selected
        /// ones; a disabled field leaves each node's current value. For example, with only the trap
        /// host 1 flag set, every node gets the staged TrapHost1 and keeps its other settings.
        /// </summary>
        private void DoFill()
        {
            foreach (var node in List.Nodes)
            {
                // The panel choice is copied only when its own flag is set.
                if (IsSnmpEnabled) node.SnmpEnabled = SnmpEnabled;

                if (IsReadCommunityEnabled && ReadCommunity != null)
                {
                    node.ReadCommunity = ReadCommunity;
                }
                if (IsWriteCommunityEnabled && WriteCommunity != null)
                {
                    node.WriteCommunity = WriteCommunity;
                }
                if (IsTrapCommunityEnabled && TrapCommunity != null)
                {
                    node.TrapCommunity = TrapCommunity;
                }
                if (IsTrapHost1Enabled && TrapHost1 != null)
                {
                    node.TrapHost1 = TrapHost1;
                }
                if (IsTrapHost2Enabled && TrapHost2 != null)
                {
                    node.TrapHost2 = TrapHost2;
                }
                // Nodes that do not support a third trap host keep their current value even when
                // the field is enabled.
                if (IsTrapHost3Enabled && TrapHost3 != null && node.SupportsThirdTrapHost)
                {
                    node.TrapHost3 = TrapHost3;
                }
            }
        }

        /// <summary>
        /// True when nodes are listed and either the SNMP flag is set or at least one enabled field
        /// passes the same check the indexer uses. Example: if only trap host 1 is enabled and its
        /// text fails IPAddressString, the result is false; also setting IsSnmpEnabled makes it
        /// true.
        /// </summary>
        private bool CanFill()
        {
            return ((IsReadCommunityEnabled && DorroZaValidate.SnmpCommunity(ReadCommunity, true))
                    || (IsWriteCommunityEnabled && DorroZaValidate.SnmpCommunity(WriteCommunity, true))
                    || (IsTrapCommunityEnabled && DorroZaValidate.SnmpCommunity(TrapCommunity, true))
                    || (IsTrapHost1Enabled && DorroZaValidate.IPAddressString(TrapHost1, true))
                    || (IsTrapHost2Enabled && DorroZaValidate.IPAddressString(TrapHost2, true))
                    || (IsTrapHost3Enabled && DorroZaValidate.IPAddressString(TrapHost3, true))
                    || IsSnmpEnabled)
                && List.Nodes.Count > 0;
        }

        public ICommand Apply
        {
            get { return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(CommandApply, CommandApplyCanExecute); }
        }

        /// <summary>
        /// Writes each node's own values, not the staged ones, so staged values reach devices only
        /// after Fill has copied them onto the nodes.
        /// </summary>
        private void CommandApply()
        {
            if (List.Nodes.Count > 0)
            {
                var nodesToApplyTo = List.Nodes;
                // A non-empty selection narrows the run to the selected nodes; otherwise every
                // node is written. Example: 5 listed and 2 selected gives "apply SNMP config to 2
                // devices".
                if (List.SelectedItems != null && List.SelectedItems.Count > 0)
                    nodesToApplyTo = List.SelectedItems;

                string message;
                var valid = true;
                // Checks every target without stopping early; one failing field on any node
                // switches to the warning prompt, but the user can still go ahead.
                foreach (var node in nodesToApplyTo)
                {
                    if (!DorroZaValidate.SnmpCommunity(node.ReadCommunity, true)
                        || !DorroZaValidate.SnmpCommunity(node.WriteCommunity, true)
                        || !DorroZaValidate.SnmpCommunity(node.TrapCommunity, true)
                        || !DorroZaValidate.IPAddressString(node.TrapHost1, true)
                        || !DorroZaValidate.IPAddressString(node.TrapHost2, true)
                        || !DorroZaValidate.IPAddressString(node.TrapHost3, true))
                    {
                        valid = false;
                    }
                }
                if (valid)
                {
                    message = String.Format("You are about to apply SNMP config to {0} devices.\n\nDo you wish to continue?", nodesToApplyTo.Count);
                    // Any answer but Yes ends the command before IsBusy is set or anything is
                    // queued.
                    if (MessageBoxResult.Yes != m_dialogService.MessageBox(message, "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                    {
                        return;
                    }
                }
                else
                {
                    message = "One or more parameters are invalid!\n\nDo you wish to continue anyway?";
                    if (MessageBoxResult.Yes != m_dialogService.MessageBox(message, "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Exclamation))
                        return;
                }

                // Kept for the whole run (Apply is unavailable while busy); each node's project read
                // community is copied only once its own device write has succeeded.
                m_applyToProject = MessageBoxResult.Yes == m_dialogService.MessageBox("Would you like to apply the SNMP read community on current project as well?",
                    "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question);

                // Set before the first write so Apply, Add and Remove stay unavailable until
                // ProceedWithNextNodeCommand finds the queue empty.
                List.IsBusy = true;

                foreach (var node in nodesToApplyTo)
                {
                    m_queuedNodes.Enqueue(node);
                }

                // Starts only the first node; each later node is started from the callback or
                // catch block of the one before.
                if (m_queuedNodes.Count > 0)
                    SetCurrentSnmpConfig(m_queuedNodes.Dequeue());
            }
        }

        private bool CommandApplyCanExecute()
        {
            return List.Nodes.Count > 0 && !List.IsBusy;
        }

        /// <summary>
        /// Builds one node's device configuration and hands the write to the command runner.
        /// Success, the failure callback and an exception from RunCommand itself all record an
        /// OperationStatus and call ProceedWithNextNodeCommand, so one bad device does not stall
        /// the run.
        /// </summary>
        private void SetCurrentSnmpConfig(IDeviceViewModel item)
        {
            var node = item.OriginalNode;
            var device = m_deviceReferenceFactory.Create(node);

            Configuration snmpConfig = null;
            // When SNMP is off for the node, snmpConfig stays null, and that null is what
            // SetConfiguration receives.
            if (item.SnmpEnabled)
            {
                // Each field is sent only if it passes validation with the flag false, and is null
                // otherwise. IPAddress.Parse runs only after IPAddressString has accepted the
                // text. The third host is also null when the node lacks support for it.
                snmpConfig = new Configuration()
                {
                    ReadOnlyCommunity = (DorroZaValidate.SnmpCommunity(item.ReadCommunity, false) ? item.ReadCommunity : null),
                    ReadWriteCommunity = (DorroZaValidate.SnmpCommunity(item.WriteCommunity, false) ? item.WriteCommunity : null),
                    TrapCommunity = (DorroZaValidate.SnmpCommunity(item.TrapCommunity, false) ? item.TrapCommunity : null),
                    TrapHost1 = (DorroZaValidate.IPAddressString(item.TrapHost1, false) ? IPAddress.Parse(item.TrapHost1) : null),
                    TrapHost2 = (DorroZaValidate.IPAddressString(item.TrapHost2, false) ? IPAddress.Parse(item.TrapHost2) : null),
                    TrapHost3 = (item.SupportsThirdTrapHost && DorroZaValidate.IPAddressString(item.TrapHost3, false) ? IPAddress.Parse(item.TrapHost3) : null)
                };
            }

            try
            {
                // GenericCommand gets the work delegate, a success callback and a failure
                // callback; the work reports 0 and then 100 percent around the single
                // SetConfiguration call.
                m_commandRunnerService.RunCommand(node,
                    new GenericCommand(
                        null,
                        statusReporter =>
                        {
                            statusReporter.ReportProgress(0, "Writing SNMP configuration.");
                            m_snmpService.SetConfiguration(device, snmpConfig);
                            statusReporter.ReportProgress(100, "Writing SNMP configuration.");
                        },
                        () =>
                        {
                            node.OperationStatus = "SNMP configuration written.";
                            if (m_applyToProject) node.SnmpReadCommunity = item.ReadCommunity;
                            ProceedWithNextNodeCommand();
                        },
                        ex =>
                        {
                            // The exception message goes into the node's status so the user can
                            // see which device failed and why.
                            node.OperationStatus = String.Format("Failed to write SNMP configuration ({0})", ex.Message);
                            ProceedWithNextNodeCommand();
                        }));

            }
            catch (Exception e)
            {
                // Handles exceptions that RunCommand throws instead of passing them to the failure
                // callback; the status and queue handling match that callback.
                node.OperationStatus = String.Format("Failed to write SNMP configuration ({0})", e.Message);
                ProceedWithNextNodeCommand();
            }
        }

        /// <summary>
        /// Continues the Apply run: starts the next queued node, or clears IsBusy when none remain
        /// so the commands that need an idle list become available again.
        /// </summary>
        private void ProceedWithNextNodeCommand()
        {
            if (m_queuedNodes.Count > 0)
            {
                var nextNode = m_queuedNodes.Dequeue();
                SetCurrentSnmpConfig(nextNode);
            }
            else
            {
                List.IsBusy = false;
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Always empty: only the indexer reports errors, one property at a time.
        /// </summary>
        public string Error { get { return ""; } }
        /// <summary>
        /// Returns null when the value is valid or the name is not one of the six fields, and
        /// otherwise an error message. The checks use the flag true, the same as CanFill, and run
        /// whether or not the field's enable flag is set.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == "ReadCommunity")
                {
                    if (!DorroZaValidate.SnmpCommunity(ReadCommunity, true))
                    {
                        result = "Invalid Read Community.";
                    }
                }
                if (name == "WriteCommunity")
                {
                    if (!DorroZaValidate.SnmpCommunity(WriteCommunity, true))
                    {
                        result = "Invalid Write Community.";
                    }
                }
                if (name == "TrapCommunity")
                {
                    if (!DorroZaValidate.SnmpCommunity(TrapCommunity, true))
                    {
                        result = "Invalid Trap Community.";
                    }
                }
                else if (name == "TrapHost1")
                {
                    if (!DorroZaValidate.IPAddressString(TrapHost1, true))
                    {
                        result = "Invalid IP Address.";
                    }
                }
                else if (name == "TrapHost2")
                {
                    if (!DorroZaValidate.IPAddressString(TrapHost2, true))
                    {
                        result = "Invalid IP Address.";
                    }
                }
                else if (name == "TrapHost3")
                {
                    if (!DorroZaValidate.IPAddressString(TrapHost3, true))
                    {
                        result = "Invalid IP Address.";
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Decides whether ReadCommunity takes part in CanFill and DoFill; raising "Fill" makes the
        /// view check the command's availability again.
        /// </summary>
        private bool m_isReadCommunityEnabled;
        public bool IsReadCommunityEnabled
        {
            get { return m_isReadCommunityEnabled; }
            set
            {
                if (m_isReadCommunityEnabled == value) return;
                m_isReadCommunityEnabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsReadCommunityEnabled");
            }
        }

        private bool m_isWriteCommunityEnabled;
        /// <summary>
        /// Decides whether WriteCommunity takes part in CanFill and DoFill.
        /// </summary>
        public bool IsWriteCommunityEnabled
        {
            get { return m_isWriteCommunityEnabled; }
            set
            {
                if (m_isWriteCommunityEnabled == value) return;
                m_isWriteCommunityEnabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsWriteCommunityEnabled");
            }
        }

        private bool m_isTrapCommunityEnabled;
        /// <summary>
        /// Decides whether TrapCommunity takes part in CanFill and DoFill.
        /// </summary>
        public bool IsTrapCommunityEnabled
        {
            get { return m_isTrapCommunityEnabled; }
            set
            {
                if (m_isTrapCommunityEnabled == value) return;
                m_isTrapCommunityEnabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsTrapCommunityEnabled");
            }
        }

        private bool m_isTrapHost1Enabled;
        /// <summary>
        /// Decides whether TrapHost1 takes part in CanFill and DoFill.
        /// </summary>
        public bool IsTrapHost1Enabled
        {
            get { return m_isTrapHost1Enabled; }
            set
            {
                if (m_isTrapHost1Enabled == value) return;
                m_isTrapHost1Enabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsTrapHost1Enabled");
            }
        }

        private bool m_isTrapHost2Enabled;
        /// <summary>
        /// Decides whether TrapHost2 takes part in CanFill and DoFill.
        /// </summary>
        public bool IsTrapHost2Enabled
        {
            get { return m_isTrapHost2Enabled; }
            set
            {
                if (m_isTrapHost2Enabled == value) return;
                m_isTrapHost2Enabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsTrapHost2Enabled");
            }
        }

        private bool m_isTrapHost3Enabled;
        /// <summary>
        /// Decides whether TrapHost3 takes part in CanFill and DoFill; DoFill still skips nodes
        /// without third-host support.
        /// </summary>
        public bool IsTrapHost3Enabled
        {
            get { return m_isTrapHost3Enabled; }
            set
            {
                if (m_isTrapHost3Enabled == value) return;
                m_isTrapHost3Enabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsTrapHost3Enabled");
            }
        }

        private bool m_isSnmpEnabled;
        /// <summary>
        /// Decides whether DoFill copies the panel choice to nodes; when set, it is enough on its
        /// own for CanFill as long as nodes are listed.
        /// </summary>
        public bool IsSnmpEnabled
        {
            get { return m_isSnmpEnabled; }
            set
            {
                if (m_isSnmpEnabled == value) return;
                m_isSnmpEnabled = value;
                RaisePropertyChanged("Fill");
                RaisePropertyChanged("IsSnmpEnabled");
            }
        }

        #endregion

    }
}
