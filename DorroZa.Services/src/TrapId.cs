/*
 * Identifies each parsed trap kind. Most come in pairs for the two states of one condition, such
 * as up and down or high and low. Unknown is declared last and is the only value outside a pair.
 */
namespace DorroZa.Services
{
    public enum TrapId
    {
        LinkUp,
        LinkDown,
        FrntRingUp,
        FrntRingDown,
        LffRemoteLinkUp,
        LffRemoteLinkFail,
        SummaryStatusOk,
        SummaryStatusWarning,
        DigitalInHigh,
        DigitalInLow,
        PowerSupplyHigh,
        PowerSupplyLow,
        TemperatureHigh,
        TemperatureLow,
        DdmVoltageHigh,
        DdmVoltageLow,
        DdmTemperatureHigh,
        DdmTemperatureLow,
        DdmBiasCurrentHigh,
        DdmBiasCurrentLow,
        DdmTxPowerHigh,
        DdmTxPowerLow,
        DdmRxPowerHigh,
        DdmRxPowerLow,
        SnrMarginCrossed,
        AddressConflictDetected,
        AddressConflictCleared,
        Unknown
    }
}
