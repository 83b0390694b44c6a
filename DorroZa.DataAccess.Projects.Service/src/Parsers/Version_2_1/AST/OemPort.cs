/*
 * Serializable OEM port with no members beyond Port.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class OemPort : Port
    {
    }
}
