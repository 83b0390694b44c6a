/*
 * Represents the automatic turbo link-rate choice, which converts to the services-side
 * TurboAutoLinkRate and matches any value of that type. Because all instances are equal, the
 * constant hash code keeps hashing consistent with Equals.
 */
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class TurboAutoLinkRate : LinkRate
    {
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return 2;
        }

        public override string ToString()
        {
            return "Auto (turbo)";
        }

        public override DorroZa.Services.TaldeVik.Shdsl.LinkRate Configuration
        {
            get { return new DorroZa.Services.TaldeVik.Shdsl.TurboAutoLinkRate(); }
        }

        public override bool Is(DorroZa.Services.TaldeVik.Shdsl.LinkRate linkRate)
        {
            return linkRate is DorroZa.Services.TaldeVik.Shdsl.TurboAutoLinkRate;
        }
    }
}
