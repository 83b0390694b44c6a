/*
 * Holds one port's communication-details snapshot and exposes it to WPF bindings as read-only
 * properties. Set stores a snapshot or null, and Clear stores null through Set. Either call raises
 * one change event that covers every property. Each getter reads the stored snapshot when asked
 * and gives null, an empty string or zero when there is none. The Has* flags combine groups of
 * these getters, so a view can hide a section when all of its values are missing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails
{
    /// <summary>
    /// Bindable snapshot of one port's communication details; each value is null, empty or zero
    /// when there is no snapshot.
    /// </summary>
    public class Data : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the only state. Getters read it on every call and cache nothing, so the values a
        /// view sees change only when Set replaces this field.
        /// </summary>
        private DorroZa.Services.CommunicationDetails m_details;

        /// <summary>
        /// Any earlier snapshot is replaced without comparison, so passing the same snapshot again
        /// still raises the change event and makes bindings read again.
        /// </summary>
        public void Set([CanBeNull] DorroZa.Services.CommunicationDetails data)
        {
            m_details = data;
            // A null property name tells WPF that every property changed, since each getter reads
            // from the snapshot.
            OnPropertyChanged(new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Clearing goes through Set so that it raises the same all-properties notification, and
        /// bound views empty themselves.
        /// </summary>
        public void Clear()
        {
            Set(null);
        }

        /// <summary>
        /// Raised only by OnPropertyChanged, and in this class always with a null property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
        public LldpPortId PortId => m_details?.PortId;

        [NotNull]
        public string PortLabel => m_details == null ? "" : m_details.PortLabel;

        [NotNull]
        public string Link => m_details == null ? "" : m_details.Link;

        /// <summary>
        /// A section is shown only when at least one of its counters was reported by the device.
        /// </summary>
        public bool HasTrafficCounters
            => TotalBytesIn != null ||
               TotalBytesOut != null ||
               BroadcastPacketsIn != null ||
               MulticastPacketsIn != null ||
               UnicastPacketsIn != null ||
               BroadcastPacketsOut != null ||
               MulticastPacketsOut != null ||
               UnicastPacketsOut != null ||
               DroppedPackets != null;

        /// <summary>
        /// Null either when there is no snapshot or when the snapshot holds no value. The view
        /// cannot tell these two cases apart.
        /// </summary>
        public long? TotalBytesIn => m_details?.TotalBytesIn;
        public long? TotalBytesOut => m_details?.TotalBytesOut;
        [CanBeNull]
        public string TotalBytesInHuman => TotalBytesIn.HasValue ? Formatting.ByteCountToHumanReadableForm((ulong)TotalBytesIn.Value) : null;
        [CanBeNull]
        public string TotalBytesOutHuman => TotalBytesOut.HasValue ? Formatting.ByteCountToHumanReadableForm((ulong)TotalBytesOut.Value) : null;

        /// <summary>
        /// The packet counters pass through from the snapshot unchanged and stay null when absent.
        /// </summary>
        public int? BroadcastPacketsIn => m_details?.BroadcastPacketsIn;
        public int? MulticastPacketsIn => m_details?.MulticastPacketsIn;
        public int? UnicastPacketsIn => m_details?.UnicastPacketsIn;

        public int? BroadcastPacketsOut => m_details?.BroadcastPacketsOut;
        public int? MulticastPacketsOut => m_details?.MulticastPacketsOut;
        public int? UnicastPacketsOut => m_details?.UnicastPacketsOut;

        public int? DroppedPackets => m_details?.DroppedPackets;

        /// <summary>
        /// True when any of the eleven fragment, size and checksum counters below is non-null. With
        /// no snapshot all of them are null, so this is false.
        /// </summary>
        public bool HasPacketStats
            => Fragments != null ||
               Oversize != null ||
               Undersize != null ||
               Jabber != null ||
               FrameChecksum != null ||
               Packets64Octets != null ||
               Packets65To127Octets != null ||
               Packets128To255Octets != null ||
               Packets256To511Octets != null ||
               Packets512To1023Octets != null ||
               Packets1024To1518Octets != null;
        public int? Fragments => m_details?.Fragments;
        public int? Oversize => m_details?.Oversize;
        public int? Undersize => m_details?.Undersize;
        public int? Jabber => m_details?.Jabber;
        public int? FrameChecksum => m_details?.FrameChecksum;
        public int? Packets64Octets => m_details?.Packets64Octets;
        public int? Packets65To127Octets => m_details?.Packets65To127Octets;
        public int? Packets128To255Octets => m_details?.Packets128To255Octets;
        public int? Packets256To511Octets => m_details?.Packets256To511Octets;
        public int? Packets512To1023Octets => m_details?.Packets512To1023Octets;
        public int? Packets1024To1518Octets => m_details?.Packets1024To1518Octets;

        /// <summary>
        /// Collisions and FrameTooLongs are not part of this check, so they never make the section
        /// visible.
        /// </summary>
        public bool HasCollisionInformation
            => AlignmentErrors != null ||
               SingleCollisionFrames != null ||
               MultipleCollisionFrames != null ||
               SqeTestErrors != null ||
               DeferredTransmissions != null ||
               LateCollisions != null ||
               ExcessiveCollisions != null ||
               InternalMacTransmitErrors != null ||
               CarrierSenseErrors != null ||
               InternalMacReceiveErrors != null ||
               SymbolErrors != null ||
               FcsErrors != null ||
               SumErrors != null;
        /// <summary>
        /// Unlike the other counters, this falls back to zero instead of null.
        /// </summary>
        public int Collisions => m_details?.Collisions ?? 0;
        /// <summary>
        /// The error counters are unsigned and pass through unscaled. They are null when absent,
        /// which is what HasCollisionInformation tests for.
        /// </summary>
        public uint? AlignmentErrors => m_details?.AlignmentErrors;
        public uint? SingleCollisionFrames => m_details?.SingleCollisionFrames;
        public uint? MultipleCollisionFrames => m_details?.MultipleCollisionFrames;
        public uint? SqeTestErrors => m_details?.SqeTestErrors;
        public uint? DeferredTransmissions => m_details?.DeferredTransmissions;
        public uint? LateCollisions => m_details?.LateCollisions;
        public uint? ExcessiveCollisions => m_details?.ExcessiveCollisions;
        public uint? InternalMacTransmitErrors => m_details?.InternalMacTransmitErrors;
        public uint? CarrierSenseErrors => m_details?.CarrierSenseErrors;
        public uint? FrameTooLongs => m_details?.FrameTooLongs;
        public uint? InternalMacReceiveErrors => m_details?.InternalMacReceiveErrors;
        public uint? SymbolErrors => m_details?.SymbolErrors;
        public uint? FcsErrors => m_details?.FcsErrors;
        public uint? SumErrors => m_details?.SumErrors;

        /// <summary>
        /// True when any of the five DDM values below is non-null. Each of them is null without a
        /// snapshot, so the section is hidden after Clear.
        /// </summary>
        public bool HasSfpInformation =>
            DdmVoltage != null ||
            DdmTemperature != null ||
            DdmTxPower != null ||
            DdmRxPower != null ||
            DdmBiasCurrent != null;

        /// <summary>
        /// Raw value divided by 1000, e.g. 3300 gives 3.3; a missing field stays null because the
        /// division is lifted.
        /// </summary>
        public double? DdmVoltage => m_details == null ? null : (double?)m_details.Voltage / 1000;
        /// <summary>
        /// Temperature is passed through as is, unlike the other four DDM values, which are
        /// divided.
        /// </summary>
        public int? DdmTemperature => m_details?.Temperature;
        /// <summary>
        /// Raw values are in hundredths, e.g. -250 gives -2.5.
        /// </summary>
        public double? DdmTxPower => m_details == null ? null : (double?)m_details.TxPower / 100;
        /// <summary>
        /// Uses the same hundredths scaling as TxPower, e.g. 150 gives 1.5. A missing value stays
        /// null.
        /// </summary>
        public double? DdmRxPower => m_details == null ? null : (double?)m_details.RxPower / 100;
        /// <summary>
        /// Divided by 1000 as for voltage, e.g. 6500 gives 6.5.
        /// </summary>
        public double? DdmBiasCurrent => m_details == null ? null : (double?)m_details.BiasCurrent / 1000;

        /// <summary>
        /// Virtual so a derived class can react to notifications. The null-conditional call means
        /// nothing happens when no view has subscribed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
