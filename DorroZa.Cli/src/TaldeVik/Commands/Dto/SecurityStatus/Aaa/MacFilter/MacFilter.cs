/*
 * MAC filter lists, each holding wildcard MAC entries with a description and the port each entry
 * applies to.
 */
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.MacFilter
{
    public class List
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public MacEntry[] Entries { get; set; }
    }

    public class MacEntry
    {
        public MacAddressWildcard MacWildcard { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Port resolves to SecurityStatus.Port from the enclosing namespace, not to Dto.Port.
        /// </summary>
        public Port Port { get; set; }
    }
}
