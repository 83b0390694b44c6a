/*
 * Declares mapping an input string to an output string for a target device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public interface IDeviceNodeParameterMapper
    {
        string Map(string input, IDeviceNode target);
    }
}
