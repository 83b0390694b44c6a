/*
 * Gives the service-layer G.HS threshold enum a displayable view-model form. There are four shared
 * instances: Disabled, Low, Medium and High. Make maps an enum value to its instance and
 * Configuration maps back. Equality rests on the description text, so a separately constructed
 * GhsThreshold("Low") equals Low and maps to the same enum value.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class GhsThreshold
    {
        public static GhsThreshold Make(Services.TaldeVik.Shdsl.GhsThreshold configuration)
        {
            switch (configuration)
            {
                case Services.TaldeVik.Shdsl.GhsThreshold.Low: return Low;
                case Services.TaldeVik.Shdsl.GhsThreshold.Medium: return Medium;
                case Services.TaldeVik.Shdsl.GhsThreshold.High: return High;
                // Any value other than Low, Medium or High, including Disabled, yields the
                // Disabled instance.
                default: return Disabled;
            }
        }

        public static GhsThreshold Disabled { get; } = new GhsThreshold("Disabled");

        public static GhsThreshold Low { get; } = new GhsThreshold("Low");

        public static GhsThreshold Medium { get; } = new GhsThreshold("Medium");

        public static GhsThreshold High { get; } = new GhsThreshold("High");

        private readonly string m_description;

        public GhsThreshold(string description)
        {
            m_description = description;
        }

        /// <summary>
        /// Each comparison uses the description-based Equals. A description matching none of Low,
        /// Medium or High maps to Disabled.
        /// </summary>
        public Services.TaldeVik.Shdsl.GhsThreshold Configuration
        {
            get
            {
                if (Equals(this, Low))
                    return Services.TaldeVik.Shdsl.GhsThreshold.Low;
                if (Equals(this, Medium))
                    return Services.TaldeVik.Shdsl.GhsThreshold.Medium;
                if (Equals(this, High))
                    return Services.TaldeVik.Shdsl.GhsThreshold.High;
                return Services.TaldeVik.Shdsl.GhsThreshold.Disabled;
            }
        }

        public override string ToString()
        {
            return m_description;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;
            return Equals((GhsThreshold)obj);
        }

        protected bool Equals(GhsThreshold other)
        {
            return string.Equals(m_description, other.m_description);
        }

        public override int GetHashCode()
        {
            // The hash comes from the same string that Equals compares, which keeps equal
            // instances in the same hash bucket.
            return m_description.GetHashCode();
        }
    }
}
