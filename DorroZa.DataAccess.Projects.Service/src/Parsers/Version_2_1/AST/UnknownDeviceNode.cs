/*
 * Serializable device node of unknown kind that adds nothing to DeviceNode.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class UnknownDeviceNode : DeviceNode
    {
    }
}
