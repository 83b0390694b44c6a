/*
 * Finds the table index whose address equals the given CIDR address by reading cfgNetIpAddr.0, .1,
 * .2 and so on in turn. The scan stops at the first match or at an empty reply, and it returns -1
 * when nothing matches.
 */
using System;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Cli.Fenbeza.Commands
{
	public class GetInterfaceIndexForAddress : Command<int>
    {
        private readonly CidrAddress m_interfaceAddress;

        public GetInterfaceIndexForAddress(CidrAddress interfaceAddress)
        {
            if (interfaceAddress == null)
            {
                throw new ArgumentNullException("interfaceAddress");
            }

            m_interfaceAddress = interfaceAddress;
        }

        public override int Execute()
        {
            int index = 0;
            int foundIndex = -1;
            while(true)
            {
                string line = Exec($"get VELNOTIX-SW6-MIB::cfgNetIpAddr.{index}").FirstOrDefault();
                // A command that emits no output lines marks the end of the table and ends the
                // scan.
                if (line == null)
                {
                    break;
                }

                CidrAddress lineAddress;
                // A line that fails to parse is skipped, and the search moves on to the next
                // index.
                if (CidrAddress.TryParse(line, out lineAddress) && lineAddress == m_interfaceAddress)
                {
                    foundIndex = index;
                    break;
                }

                index++;
            }

            return foundIndex;
        }
    }
}
