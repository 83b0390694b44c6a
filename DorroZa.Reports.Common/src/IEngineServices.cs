/*
 * Supplies report builders with a picture for a given device and one for the overall topology.
 */
using System.Drawing;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Reports.Common
{
    public interface IEngineServices
    {
        Image LookupDeviceImage(IDeviceNode device);

        Image GetTopologyImage();
    }
}
