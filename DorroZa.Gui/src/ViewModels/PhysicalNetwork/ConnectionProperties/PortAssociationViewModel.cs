/*
 * Pairs a port on the displayed source device with its peer on the target device. It exposes
 * labels, a DSL flag and bindable signal readings for each side. The readings keep their default
 * values until ConnectionViewModel's signal fetch assigns them. The Has flags turn true once a
 * strength has been assigned, and each setter raises a change notice only when its value actually
 * changes.
 */
using System;
using System.Runtime.CompilerServices;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public class PortAssociationViewModel : WeViewModelBase, IPortAssociationViewModel
    {
        public PortAssociationViewModel(IPort source, IPort target)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            Source = source;
            Target = target;
        }

        /// <summary>
        /// A port with no name is labelled "Manually added".
        /// </summary>
        public string SourceLabel => Source.Name?.ToString() ?? "Manually added";
        public string TargetLabel => Target.Name?.ToString() ?? "Manually added";
        /// <summary>
        /// Only the source port's name and type are checked; the target port's type is not
        /// consulted. An unnamed source port is never DSL, so it is never queried for signal
        /// readings.
        /// </summary>
        public bool IsDsl => Source.Name != null && Source.Type == PortType.Dsl;

        /// <summary>
        /// Both are set once in the constructor and are never null. ConnectionViewModel reads their
        /// PortId, Name and PortConnection.
        /// </summary>
        public IPort Source { get; }
        public IPort Target { get; }

        private SignalStrength m_sourceSignalStrength;
        public SignalStrength SourceSignalStrength
        {
            get
            {
                return m_sourceSignalStrength;
            }
            set
            {
                // Set before the equality check, so a reading equal to the default still counts.
                HasSourceSignalStrength = true;
                if (m_sourceSignalStrength == value)
                    return;
                m_sourceSignalStrength = value;
                RaisePropertyChanged(() => SourceSignalStrength);
            }
        }

        private SignalStrength m_targetSignalStrength;
        public SignalStrength TargetSignalStrength
        {
            get
            {
                return m_targetSignalStrength;
            }
            set
            {
                // Flagged before the equality check, as in SourceSignalStrength.
                HasTargetSignalStrength = true;
                if (m_targetSignalStrength == value)
                    return;
                m_targetSignalStrength = value;
                RaisePropertyChanged(() => TargetSignalStrength);
            }
        }

        private bool m_hasSourceSignalStrength;
        public bool HasSourceSignalStrength
        {
            get { return m_hasSourceSignalStrength; }
            set
            {
                if (m_hasSourceSignalStrength == value)
                    return;
                m_hasSourceSignalStrength = value;
                RaisePropertyChanged(() => HasSourceSignalStrength);
            }
        }

        private bool m_hasTargetSignalStrength;
        public bool HasTargetSignalStrength
        {
            get { return m_hasTargetSignalStrength; }
            set
            {
                if (m_hasTargetSignalStrength == value)
                    return;
                m_hasTargetSignalStrength = value;
                RaisePropertyChanged(() => HasTargetSignalStrength);
            }
        }

        /// <summary>
        /// SNR has no Has flag, so a reading of 0 cannot be told apart from no reading.
        /// </summary>
        private int m_sourceSnr;
        public int SourceSNR
        {
            get { return m_sourceSnr; }
            set
            {
                if (m_sourceSnr == value)
                    return;
                m_sourceSnr = value;
                RaisePropertyChanged(() => SourceSNR);
            }
        }

        private int m_targetSnr;
        public int TargetSNR
        {
            get { return m_targetSnr; }
            set
            {
                if (m_targetSnr == value)
                    return;
                m_targetSnr = value;
                RaisePropertyChanged(() => TargetSNR);
            }
        }
    }
}
