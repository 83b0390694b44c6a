/*
 * Stands for the automatic link-rate choice in the view model. Any two instances are equal and it
 * displays as "Auto". It maps to, and recognizes, the service-layer automatic link rate.
 */
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class AutoLinkRate : LinkRate
    {
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            // The constant hash agrees with Equals, which treats every instance of exactly this
            // type as equal.
            return 1;
        }

        public override string ToString()
        {
            return "Auto";
        }

        public override Services.TaldeVik.Shdsl.LinkRate Configuration => new Services.TaldeVik.Shdsl.AutoLinkRate();

        public override bool Is(Services.TaldeVik.Shdsl.LinkRate linkRate)
        {
            return linkRate is Services.TaldeVik.Shdsl.AutoLinkRate;
        }
    }
}
