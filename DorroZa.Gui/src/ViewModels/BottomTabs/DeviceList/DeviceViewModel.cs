/*
 * Wraps one device node as a bindable list row. Each getter reads straight from the node or a
 * service, and each handler raises change notification for the properties that depend on the event
 * it receives. The constructor subscribes to the node's change events, to the command runner's
 * per-node idle, progress, completion and cancellation callbacks, to the filter service's mode and
 * expression events, and to the node's tag holder. Dispose detaches the handlers it names, so it
 * should run when the row is discarded. Status switches between the node's own operation status
 * while idle and progress text from command reports while busy. Selection and filter state are
 * stored as tags on the node's attached tag holder, not in fields here.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using Microsoft.Practices.ServiceLocation;
using System.Net;
using DorroZa.ApplicationServices.Tagging;
using Version = DorroZa.Common.Version;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel
    {
        private readonly IFilteringModeService m_filterModeService;
        private readonly IDeviceNode m_model;
        private readonly IService m_backupService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        /// <summary>
        /// Progress text for the busy state. Progress reports set it and cancellation clears it.
        /// Status ignores it whenever the runner reports the node idle.
        /// </summary>
        private string m_status;

        /// <summary>
        /// All arguments are checked before any subscription is made, so a constructor that throws
        /// leaves no handler attached to the node or services.
        /// </summary>
        public DeviceViewModel(IDeviceNode deviceNode, IFilteringModeService filteringModeService, IService backupService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (null == deviceNode) throw new ArgumentNullException("deviceNode");
            if (null == deviceNode) throw new ArgumentNullException("deviceNode");
            if (null == filteringModeService) throw new ArgumentNullException("filteringModeService");
            if (null == backupService) throw new ArgumentNullException("backupService");
            if (null == commandRunnerService) throw new ArgumentNullException("commandRunnerService");
            if (null == deviceReferenceFactory) throw new ArgumentNullException("deviceReferenceFactory");

            m_filterModeService = filteringModeService;
            m_backupService = backupService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;

            // Filter service handlers are attached here and detached again in Dispose.
            filteringModeService.CurrentModeChanged += CurrentFilterModeChanged;
            filteringModeService.CurrentFilterExpressionChanged += CurrentFilterExpressionChanged;

            m_model = deviceNode;

            m_model.IpConflictChanged += ModelOnIpConflictChanged;
            m_model.FamilyChanged += ModelOnFamilyChanged;
            // Only vendor nodes have a backup firmware version, so this event is hooked only when
            // the node implements that interface. Dispose repeats the same type test.
            if (m_model is IVendorDeviceNode)
                ((IVendorDeviceNode)m_model).FirmwareBackupVersionChanged += ModelOnFirmwareBackupVersionChanged;
            m_model.FirmwareVersionChanged += ModelOnFirmwareVersionChanged;
            m_model.HostnameChanged += ModelOnHostnameChanged;
            m_model.IPAddressChanged += ModelOnIPAddressChanged;
            m_model.LocationChanged += ModelOnLocationChanged;
            m_model.ChassisIdChanged += ModelOnLldpChassisIdChanged;
            m_model.ModelChanged += ModelOnModelChanged;
            m_model.NetmaskChanged += ModelOnNetmaskChanged;
            m_model.SerialNumberChanged += ModelOnSerialNumberChanged;
            m_model.SNMPReachableChanged += ModelOnSNMPReachableChanged;
            m_model.SnmpReadCommunityChanged += ModelOnSNMPReadCommunityChanged;

            // The runner keys these callbacks by node, so Dispose must pass the same node instance
            // to unregister them.
            m_commandRunnerService.RegisterIdleChangedEvent(m_model, ModelIdleChanged);
            m_commandRunnerService.RegisterCommandCompletedEvent(m_model, OnRunCommandCompleted);
            m_commandRunnerService.RegisterCommandProgressEvent(m_model, OnCommandStatusReport);
            m_commandRunnerService.RegisterCommandCancelledEvent(m_model, OnRunCommandCancelled);

            m_model.OperationStatusChanged += OnOperationStatusChanged;
            // Starts empty so Status never returns null for a busy node before its first progress
            // report.
            m_status = "";

            // Any tag added to or removed from the node re-raises IsSelected, whichever tag it
            // was, because selection is stored as a tag.
            m_model.GetAttachedObject<ITagHolder>().TagChanged += OnTagChanged;
        }
        private void OnTagChanged(ITagHolder tagHolder, ITag tag, bool tagAdded)
        {
            RaisePropertyChanged(() => IsSelected);
        }
        private void OnOperationStatusChanged()
        {
            RaisePropertyChanged(() => Status);
        }
        /// <summary>
        /// The setter only adds or removes the selection tag. The change notification arrives back
        /// through the tag holder's TagChanged event and OnTagChanged, not from the setter itself.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_model.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Selection);
            }
            set
            {
                if (value)
                    m_model.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection);
                else
                    m_model.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Selection);
            }
        }

        /// <summary>
        /// Detaches the handlers listed here from the node, the command runner and the filter
        /// service, so they stop calling into this view model.
        /// </summary>
        public virtual void Dispose()
        {
            m_model.IpConflictChanged -= ModelOnIpConflictChanged;
            m_model.FamilyChanged -= ModelOnFamilyChanged;
            if (m_model is IVendorDeviceNode)
                ((IVendorDeviceNode)m_model).FirmwareBackupVersionChanged -= ModelOnFirmwareBackupVersionChanged;
            m_model.FirmwareVersionChanged -= ModelOnFirmwareVersionChanged;
            m_model.HostnameChanged -= ModelOnHostnameChanged;
            m_model.IPAddressChanged -= ModelOnIPAddressChanged;
            m_model.LocationChanged -= ModelOnLocationChanged;
            m_model.ChassisIdChanged -= ModelOnLldpChassisIdChanged;
            m_model.ModelChanged -= ModelOnModelChanged;
            m_model.NetmaskChanged -= ModelOnNetmaskChanged;
            m_model.SerialNumberChanged -= ModelOnSerialNumberChanged;
            m_model.SNMPReachableChanged -= ModelOnSNMPReachableChanged;
            m_model.SnmpReadCommunityChanged -= ModelOnSNMPReadCommunityChanged;
            m_commandRunnerService.UnregisterIdleChangedEvent(m_model, ModelIdleChanged);
            m_commandRunnerService.UnregisterCommandCompletedEvent(m_model, OnRunCommandCompleted);
            m_commandRunnerService.UnregisterCommandCancelledEvent(m_model, OnRunCommandCancelled);
            m_commandRunnerService.UnregisterCommandProgressEvent(m_model, OnCommandStatusReport);
            m_filterModeService.CurrentModeChanged -= CurrentFilterModeChanged;
            m_filterModeService.CurrentFilterExpressionChanged -= CurrentFilterExpressionChanged;
        }
        /// <summary>
        /// A negative percent means there is no progress figure, so only the text is kept. For
        /// example, (40, "Uploading") gives "Uploading (40% complete)" and (-1, "Uploading") gives
        /// "Uploading".
        /// </summary>
        private void OnCommandStatusReport(int percent, string status)
        {
            m_status = percent >= 0 ? $"{status} ({percent}% complete)" : status;
            RaisePropertyChanged(() => Status);
        }

        public virtual IDeviceNode NodeModel => m_model;

        /// <summary>
        /// A finished command may have changed any device value, so every binding is refreshed
        /// rather than a chosen few.
        /// </summary>
        void OnRunCommandCompleted(object sender, ICommandBase command)
        {
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Cancellation drops the progress text. Completion leaves it in place, but Status hides it
        /// once the runner reports the node idle.
        /// </summary>
        void OnRunCommandCancelled(object sender, ICommandBase command)
        {
            m_status = "";
            RaisePropertyChanged(() => Status);
        }

        void ModelOnHostnameChanged()
        {
            RaisePropertyChanged(() => Hostname);
        }

        /// <summary>
        /// Status chooses its source by idleness, so it is re-raised together with IsIdle.
        /// </summary>
        void ModelIdleChanged(bool isIdle)
        {
            RaisePropertyChanged(() => IsIdle);
            RaisePropertyChanged(() => Status);
        }


        public bool IsIdle => m_commandRunnerService.IsIdle(NodeModel);

        public string Hostname => m_model.Hostname;

        void ModelOnIPAddressChanged(IDeviceNode node, IPAddress oldIP, IPAddress newIP)
        {
            RaisePropertyChanged(() => IPAddress);
        }

        /// <summary>
        /// Gives null when the node has no address, whereas Netmask gives an empty string in that
        /// case.
        /// </summary>
        public string IPAddress => m_model.IPAddress?.ToString();

        private static string MakeSortable(IPAddress ipAddress)
        {
            return string.Join("", ipAddress.GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A missing address or netmask becomes an empty string, which sorts ahead of every hex
        /// value.
        /// </summary>
        public string SortableIPAddress => (m_model.IPAddress == null) ? "" : MakeSortable(m_model.IPAddress);
        public string SortableNetmask => (m_model.Netmask == null) ? "" : MakeSortable(m_model.Netmask);

        void ModelOnNetmaskChanged()
        {
            RaisePropertyChanged(() => Netmask);
        }

        public string Netmask => m_model.Netmask?.ToString() ?? "";


        void ModelOnLldpChassisIdChanged()
        {
            RaisePropertyChanged(() => LldpChassisId);
            RaisePropertyChanged(() => LldpChassisIdAsMAC);
        }

        public LldpChassisId LldpChassisId => m_model.ChassisId;

        /// <summary>
        /// Returns the chassis id value only when its type is MAC address. Other id types and a
        /// missing id both give an empty string.
        /// </summary>
        public string LldpChassisIdAsMAC
        {
            get
            {
                var chassisIdentifier = m_model.ChassisId;
                if (chassisIdentifier == null || chassisIdentifier.Type != LldpChassisIdType.MacAddress) return "";
                return chassisIdentifier.Value;
            }
        }

        void ModelOnFamilyChanged()
        {
            RaisePropertyChanged(() => Family);
        }

        public string Family => m_model.Family;

        void ModelOnModelChanged()
        {
            RaisePropertyChanged(() => Model);
        }

        public string Model => m_model.Model;

        void ModelOnSerialNumberChanged()
        {
            RaisePropertyChanged(() => SerialNumber);
        }

        public string SerialNumber => m_model.SerialNumber;

        void ModelOnFirmwareVersionChanged()
        {
            RaisePropertyChanged(() => FirmwareVersion);
        }

        public Version FirmwareVersion => m_model.FirmwareVersion;


        void ModelOnFirmwareBackupVersionChanged()
        {
            RaisePropertyChanged(() => FirmwareBackupVersion);
        }

        /// <summary>
        /// Null for nodes that are not vendor nodes, matching the conditional subscription in the
        /// constructor.
        /// </summary>
        public Version FirmwareBackupVersion => (m_model as IVendorDeviceNode)?.FirmwareBackupVersion;


        void ModelOnLocationChanged()
        {
            RaisePropertyChanged(() => Location);
        }

        public string Location => m_model.Location;


        /// <summary>
        /// While the runner reports the node idle, this shows the node's operation status.
        /// Otherwise it shows the last text built by OnCommandStatusReport.
        /// </summary>
        public string Status
        {
            get
            {
                if (m_commandRunnerService.IsIdle(m_model)) return m_model.OperationStatus;
                return m_status;
            }
        }

        void ModelOnIpConflictChanged()
        {
            RaisePropertyChanged(() => IPConflict);
        }

        public bool IPConflict => m_model.IpConflict;

        /// <summary>
        /// The three SNMP flags derive from one state, so it and all three are raised when it changes.
        /// </summary>
        void ModelOnSNMPReachableChanged(INetworkNode node, AccessibilityState newState)
        {
            RaisePropertyChanged(() => SNMPReachable);
            RaisePropertyChanged(() => IsSNMPAccessable);
            RaisePropertyChanged(() => IsSNMPInaccessable);
            RaisePropertyChanged(() => IsSNMPStateUnknown);
        }

        public bool IsSNMPInaccessable => m_model.SNMPReachable == AccessibilityState.Inaccessible;

        public bool IsSNMPAccessable => m_model.SNMPReachable == AccessibilityState.Accessible;

        public bool IsSNMPStateUnknown => m_model.SNMPReachable == AccessibilityState.Unknown;

        void ModelOnSNMPReadCommunityChanged()
        {
            RaisePropertyChanged(() => SNMPReadCommunity);
        }

        public string SNMPReadCommunity => m_model.EffectiveSnmpReadCommunity;

        /// <summary>
        /// A node passes when it does not carry the filter tag.
        /// </summary>
        bool PassesFilter => !m_model.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter);

        /// <summary>
        /// A null expression means no filter is set, which makes both IsFilterHighlighted and
        /// IsFilterHidden false in every mode.
        /// </summary>
        bool IsFilteringTurnedOn => m_filterModeService.CurrentFilterExpression != null;

        /// <summary>
        /// True only when a filter expression is set, the node passes it, and the mode is
        /// Highlighting. For example, in Filtering mode a passing node gives false here and also
        /// false for IsFilterHidden.
        /// </summary>
        public bool IsFilterHighlighted => 
            IsFilteringTurnedOn
            &&
            PassesFilter
            &&
            m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.Highlighting;

        /// <summary>
        /// Both filtering modes hide rows that fail the expression.
        /// </summary>
        public bool IsFilterHidden => 
            IsFilteringTurnedOn
            &&
            !PassesFilter
            &&
            (m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.Filtering
             ||
             m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.PartialFiltering);

        /// <summary>
        /// A mode change can flip both filter flags, so every property is raised rather than only
        /// those two.
        /// </summary>
        private void CurrentFilterModeChanged(FilteringMode obj)
        {
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Only the two filter flags read the expression, so only they are raised.
        /// </summary>
        private void CurrentFilterExpressionChanged(IFilterExpression obj)
        {
            RaisePropertyChanged(() => IsFilterHighlighted);
            RaisePropertyChanged(() => IsFilterHidden);
        }

        /// <summary>
        /// Splits the label on 'T', 'Z' and '.', keeping empty pieces. "aTb.cZ" yields a, b, c and
        /// an empty piece, so it returns "a b". A label that gives two pieces or fewer is returned
        /// unchanged.
        /// </summary>
        string GetBackupLabel(string value)
        {
            var array = value.Split(new char[] { 'T', 'Z', '.' });
            if (array.Length > 2)
                return array[0] + " " + array[1];
            else
                return value;
        }

        /// <summary>
        /// Queries the backup service on every read, using a reference built from the node, and
        /// labels the first entry it enumerates. "-" means no entry exists. No handler raises this
        /// property on its own; it refreshes only when all properties are raised, such as after a
        /// command completes.
        /// </summary>
        public string LastBackup
        {
            get
            {
                var config = m_backupService.Enumerate(m_deviceReferenceFactory.Create(m_model)).FirstOrDefault();
                return (config == null) ? "-" : GetBackupLabel(config.Label);
            }
        }

        /// <summary>
        /// Nodes that are not vendor nodes, or have no mode set, report None.
        /// </summary>
        public FrntMode FrntMode => (m_model as IVendorDeviceNode)?.FRNTMode ?? FrntMode.None;

        public AccessibilityState SNMPReachable => m_model.SNMPReachable;
    }
}
