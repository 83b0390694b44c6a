/*
 * Gives one interface index a static address by first setting cfgNetIpProto to 0 and then writing
 * the CIDR address to cfgNetIpAddr at the same index.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Cli.Fenbeza.Commands
{
    public class SetIpAddress : SetterCommand
    {
        private readonly int m_interfaceIndex;
        private readonly CidrAddress m_address;

        /// <summary>
        /// When apply is requested, it goes out through Session.SendCommand and no reply is read,
        /// unlike the gateway and hostname setters.
        /// </summary>
        public SetIpAddress(int interfaceIndex, CidrAddress address, bool apply) : base(apply, waitForApplyResponse: false)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            m_interfaceIndex = interfaceIndex;
            m_address = address;
        }

        protected override void DoExecute()
        {
            //request ip protocol static->0
            Exec($"set VELNOTIX-SW6-MIB::cfgNetIpProto.{m_interfaceIndex} 0");
            //set ip address
            Exec($"set VELNOTIX-SW6-MIB::cfgNetIpAddr.{m_interfaceIndex} {m_address}");
        }
    }
}
