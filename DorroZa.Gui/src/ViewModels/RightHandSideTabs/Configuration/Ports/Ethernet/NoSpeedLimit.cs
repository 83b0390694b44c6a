/*
 * Marks the absence of a rate limit. It displays as an empty string, and every instance of exactly
 * this type equals every other, with hash code zero.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public class NoSpeedLimit: PortSpeedLimit {
        public override string ToString() {
            return "";
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return true;
        }

        public override int GetHashCode() {
            return 0;
        }
    }
}
