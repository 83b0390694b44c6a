/*
 * Maps a services-layer LLDP connection item to the physical-network model type by copying its
 * local port number, remote chassis ID, remote port ID and timestamp into a new instance.
 */
using DorroZa.Models.PhysicalNetwork;
using ServicesLldpConnectionItem = DorroZa.Services.LldpConnectionItem;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public static class LldpConnectionItemExtensions
    {
        public static LldpConnectionItem ToModel(this ServicesLldpConnectionItem lldpConnectionItem)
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
