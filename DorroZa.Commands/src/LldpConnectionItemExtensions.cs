/*
 * Maps a service-layer LLDP connection item to the model type of the same name. It copies the
 * local port number, remote chassis id, remote port id and timestamp, and sets no other fields.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public static class LldpConnectionItemExtensions
    {
        public static LldpConnectionItem ToModel(this Services.LldpConnectionItem lldpConnectionItem)
        {
            return new LldpConnectionItem
            {
                LocalPortNumber = lldpConnectionItem.LocalPortNumber,
                RemoteChassisId = lldpConnectionItem.RemoteChassisId,
                RemotePortId = lldpConnectionItem.RemotePortId,
                Timestamp = lldpConnectionItem.Timestamp
            };
        }
    }
}
