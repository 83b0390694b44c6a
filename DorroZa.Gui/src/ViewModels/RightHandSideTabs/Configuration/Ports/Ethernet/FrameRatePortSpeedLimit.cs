/*
 * Holds a frame-rate limit as a number plus a unit and shows it as text such as "7700 fps". Limits
 * are compared by their rate converted to frames per second.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public class FrameRatePortSpeedLimit: PortSpeedLimit {
        public FrameRatePortSpeedLimit(uint speed, FrameRateUnit unit) {
            Unit = unit;
            Speed = speed;
        }

        public FrameRateUnit Unit { get; }
        public uint Speed { get; }

        public override string ToString() {
            return $"{Speed} {UnitSuffix}";
        }

        /// <summary>
        /// Unit values outside the listed cases display with the Mfps suffix.
        /// </summary>
        private string UnitSuffix {
            get {
                switch (Unit) {
                    case FrameRateUnit.FramesPerSecond:
                        return "fps";
                    case FrameRateUnit.KiloFramesPerSecond:
                        return "kfps";
                    case FrameRateUnit.MegaFramesPerSecond:
                    default:
                        return "Mfps";
                }
            }
        }

        /// <summary>
        /// Each unit step multiplies by 1000: 10 kfps gives 10,000 and 1 Mfps gives 1,000,000, so
        /// 1000 kfps and 1 Mfps are equal. Unknown unit values count as Mfps.
        /// </summary>
        public uint SpeedInFramesPerSecond {
            get {
                switch (Unit) {
                    case FrameRateUnit.FramesPerSecond:
                        return Speed;
                    case FrameRateUnit.KiloFramesPerSecond:
                        return Speed * 1000;
                    case FrameRateUnit.MegaFramesPerSecond:
                    default:
                        return Speed * 1000 * 1000;
                }
            }
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The type must match exactly, so a frame-rate limit never equals a bit-rate limit,
            // even when the numbers are the same.
            if (obj.GetType() != GetType()) return false;
            return Equals((FrameRatePortSpeedLimit) obj);
        }

        protected bool Equals(FrameRatePortSpeedLimit other) {
            return SpeedInFramesPerSecond == other.SpeedInFramesPerSecond;
        }

        public override int GetHashCode() {
            return ((int) Unit * 397) ^ (int) Speed;
        }
    }
}
