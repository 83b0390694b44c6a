/*
 * Holds what is known about one scanned device: its IP address and netmask, LLDP chassis ID,
 * firmware version and family, as plain settable properties.
 */
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services {
    public class IpConfigScannedDevice {
        public IPAddress IP {
            get;
            set;
        }

        public IPAddress Netmask {
            get;
            set;
        }

        public LldpChassisId LldpChassisId {
            get;
            set;
        }

        public Version Firmware {
            get;
            set;
        }

        public string Family {
            get;
            set;
        }
    }
}
