/*
 * Pairs a source port with a target port for display, with labels, a DSL flag, and settable signal
 * strength and SNR values for each end.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public interface IPortAssociationViewModel
    {
        string SourceLabel { get; }
        string TargetLabel { get; }
        bool IsDsl { get; }
        IPort Source { get; }
        IPort Target { get; }

        SignalStrength SourceSignalStrength { get; set; }
        SignalStrength TargetSignalStrength { get; set; }
        /// <summary>
        /// Each Has flag sits beside a SignalStrength property, so a view can show a reading as
        /// absent instead of showing the type's default value.
        /// </summary>
        bool HasSourceSignalStrength { get; set; }
        bool HasTargetSignalStrength { get; set; }
        int SourceSNR { get; set; }
        int TargetSNR { get; set; }
    }
}
