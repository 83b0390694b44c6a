// Namespaces that GUI files name in using directives; no types of theirs are used.
namespace DorroZa.Models.PhysicalNetwork.Devices.PortStats
{
}

namespace DorroZa.Models.PhysicalNetwork.Alarms
{
}
