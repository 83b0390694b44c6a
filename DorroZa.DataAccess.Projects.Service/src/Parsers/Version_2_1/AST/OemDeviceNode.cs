/*
 * Serializable OEM device node with no members beyond KnownDeviceNode.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class OemDeviceNode : KnownDeviceNode
    {
    }
}
