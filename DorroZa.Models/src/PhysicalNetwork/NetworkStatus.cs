/*
 * The activity the whole network is in: idle, scanning or a batch operation.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public enum NetworkStatus
    {
        Idle,
        Scanning,
        BatchFirmwareUpdate,
        BatchUpdateDetails
    }
}
