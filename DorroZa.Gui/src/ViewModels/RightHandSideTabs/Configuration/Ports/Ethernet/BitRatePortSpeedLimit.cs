/*
 * Holds a bit-rate limit as a number plus a unit and shows it as text such as "64 kbps". Limits
 * are compared by their rate converted to kilobits per second, so the same rate written in
 * different units counts as equal.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public class BitRatePortSpeedLimit: PortSpeedLimit {
        public BitRatePortSpeedLimit(uint speed, BitRateUnit unit) {
            Unit = unit;
            Speed = speed;
        }

        public BitRateUnit Unit { get; }
        public uint Speed { get; }

        public override string ToString() {
            return $"{Speed} {UnitSuffix}";
        }

        private string UnitSuffix {
            get {
                switch (Unit) {
                    case BitRateUnit.KiloBitsPerSecond:
                        return "kbps";
                    case BitRateUnit.MegaBitsPerSecond:
                        return "Mbps";
                    case BitRateUnit.GigaBitsPerSecond:
                    default:
                        return "Gbps";
                }
            }
        }

        /// <summary>
        /// Normalizes to kbps by multiplying by 1000 per unit step: 2 Mbps gives 2000 and 1 Gbps
        /// gives 1,000,000. Any unit value not listed is handled as Gbps, as the suffix is.
        /// </summary>
        public uint SpeedInKiloBitsPerSecond {
            get {
                switch (Unit) {
                    case BitRateUnit.KiloBitsPerSecond:
                        return Speed;
                    case BitRateUnit.MegaBitsPerSecond:
                        return Speed * 1000;
                    case BitRateUnit.GigaBitsPerSecond:
                    default:
                        return Speed * 1000 * 1000;
                }
            }
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime type must match exactly, so a frame-rate limit or a derived type never
            // equals this one.
            if (obj.GetType() != GetType()) return false;
            return Equals((BitRatePortSpeedLimit) obj);
        }

        protected bool Equals(BitRatePortSpeedLimit other) {
            return SpeedInKiloBitsPerSecond == other.SpeedInKiloBitsPerSecond;
        }

        public override int GetHashCode() {
            return ((int) Unit * 397) ^ (int) Speed;
        }
    }
}
