/*
 * Answers yes-or-no feature questions for a given device. Every method takes an IDeviceDescription
 * and returns a bool, so an implementation can decide from family, model, port counts, version or
 * MAC address. Callers ask about one feature at a time. The interface sets no order between calls
 * and no links between answers.
 */
namespace VendorBranding
{
    public interface ICapabilities
    {
        /// <summary>
        /// Only asks whether this limitation is available. Setting or editing it is a separate
        /// question, answered by SupportsCpuBandwidthEditing.
        /// </summary>
        bool SupportsCpuBandwidthLimitationInFramesPerSecond(IDeviceDescription deviceDescription);
        bool SupportsBackup(IDeviceDescription deviceDescription);
        bool SupportsFrntHorseshoe(IDeviceDescription deviceDescription);
        bool HasPoE(IDeviceDescription deviceDescription);
        bool SupportsSfps(IDeviceDescription deviceDescription);
        bool SupportsBasicSetup(IDeviceDescription deviceDescription);
        bool SupportsSettingHostname(IDeviceDescription deviceDescription);
        bool SupportsSettingLocation(IDeviceDescription deviceDescription);
        bool SupportsSettingDefaultGateway(IDeviceDescription deviceDescription);
        /// <summary>
        /// The general upgrade flag and the two transport-specific flags below are separate
        /// queries. Nothing here makes one imply another, so callers that need a transport should
        /// check it explicitly.
        /// </summary>
        bool SupportsFirmwareUpgrade(IDeviceDescription deviceDescription);
        bool SupportsFirmwareUpgradeViaFtp(IDeviceDescription deviceDescription);
        bool SupportsFirmwareUpgradeViaHttp(IDeviceDescription deviceDescription);
        bool SupportsMacFilter(IDeviceDescription deviceDescription);
        bool Supports8021X(IDeviceDescription deviceDescription);
        bool SupportsManagementHardening(IDeviceDescription deviceDescription);
        bool SupportsRoutingHardening(IDeviceDescription deviceDescription);
        /// <summary>
        /// The Supports…Editing group from here down reports whether each configuration area can be
        /// changed, not whether it can be viewed.
        /// </summary>
        bool SupportsSnmpEditing(IDeviceDescription deviceDescription);
        bool SupportsFrntEditing(IDeviceDescription deviceDescription);
        bool SupportsRstpEditing(IDeviceDescription deviceDescription);
        bool SupportsVlanEditing(IDeviceDescription deviceDescription);
        bool SupportsEthPortEditing(IDeviceDescription deviceDescription);
        bool SupportsDslPortEditing(IDeviceDescription deviceDescription);
        bool SupportsCpuBandwidthEditing(IDeviceDescription deviceDescription);
        bool SupportsGeneralConfigEditing(IDeviceDescription deviceDescription);
        bool SupportsPasswordEditing(IDeviceDescription deviceDescription);
        bool SupportsPowerLedBlinking(IDeviceDescription deviceDescription);
        bool SupportsReboot(IDeviceDescription deviceDescription);
        bool SupportsFactoryReset(IDeviceDescription deviceDescription);
        bool SupportsRingCouplingEditing(IDeviceDescription deviceDescription);
    }
}
