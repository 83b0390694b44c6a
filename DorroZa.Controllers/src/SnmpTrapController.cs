/*
 * Marks a network node SNMP-inaccessible when an SNMP trap arrives from its IP address. Start
 * subscribes to the trap host and Dispose unsubscribes. Each trap is handled on the UI thread
 * against whichever project is open at that moment.
 */
using System;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Controllers
{
    /// <summary>
    /// This class is responsible for monitoring incoming SNMP trap messages.
    /// </summary>
    public class SnmpTrapController : ISnmpTrapController
    {
        private readonly IGlobalState m_globalState;
        private readonly ISnmpTrapHost m_snmpTrapHost;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public SnmpTrapController(IGlobalState globalState, ISnmpTrapHost snmpTrapHost,
                                  IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if(globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if(snmpTrapHost == null)
                throw new ArgumentNullException(nameof(snmpTrapHost));
            if(uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));

            m_globalState = globalState;
            m_snmpTrapHost = snmpTrapHost;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public void Dispose()
        {
            m_snmpTrapHost.TrapEvent -= OnTrap;
        }

        public void Start()
        {
            m_snmpTrapHost.TrapEvent += OnTrap;
        }

        private void OnTrap(DateTime timestamp, System.Net.IPAddress peerAddress, SnmpSharpNet.Oid trapOid,
                            SnmpSharpNet.VbCollection trapVariables)
        {
            m_uiThreadSynchronizer.CallAsync
            (
                () =>
                {
                    // The trap OID and variables are not examined; only the sender's address is
                    // used.
                    var netnode = m_globalState.CurrentlyOpenProject?.PhysicalNetwork.FindByIp(peerAddress).ToArray();

                    // Nothing happens when no project is open, no node has that address, or more
                    // than one node does.
                    if(netnode == null || netnode.Length != 1)
                        return;

                    netnode[0].SNMPReachable = AccessibilityState.Inaccessible;
                },
                false
            );
        }
    }
}
