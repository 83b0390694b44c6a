/*
 * Carries one received LLDP announcement: the local interface that heard it, the neighbour's
 * chassis and port IDs, its time to live, the time it lapses and an optional management address.
 */
using System;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services {
    public class LldpInformation {
        public MacAddress LocalInterfaceMac {
            get;
            set;
        }

        public LldpChassisId ChassisId {
            get;
            set;
        }

        public LldpPortId PortId {
            get;
            set;
        }

        public UInt16 TimeToLive {
            get;
            set;
        }

        /// <summary>
        /// The listener sets this to the receive time plus TimeToLive seconds.
        /// </summary>
        public DateTime ExpiryTimeUtc {
            get;
            set;
        }

        public IPAddress ManagementAddress {
            get;
            set;
        }

        /// <summary>
        /// ExpiryTimeUtc and ManagementAddress are left out of the text form.
        /// </summary>
        public override string ToString() {
            return $"Local Interface: {LocalInterfaceMac}, ChassisId: {ChassisId}, PortId: {PortId}, TimeToLive: {TimeToLive}";
        }
    }
}
