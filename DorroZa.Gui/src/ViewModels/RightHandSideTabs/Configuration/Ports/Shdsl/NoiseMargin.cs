/*
 * Wraps the three noise-margin choices as display objects identified by their description text,
 * and translates between them and the services-side NoiseMargin values. Make maps a stored value
 * to one of the shared instances, and Configuration maps back. Reliable is the fallback in both
 * directions, so an unrecognised value round-trips as Reliable.
 */
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class NoiseMargin
    {
        private readonly string m_description;

        public NoiseMargin(string description)
        {
            m_description = description;
        }

        public DorroZa.Services.TaldeVik.Shdsl.NoiseMargin Configuration
        {
            get
            {
                // Equality compares descriptions, so any instance built with "Normal" maps to
                // Normal, not only the shared instance.
                if (Equals(this, Normal)) return DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.Normal;
                if (Equals(this, HighSpeed)) return DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.HighSpeed;
                return DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.Reliable;
            }
        }

        public static NoiseMargin Make(DorroZa.Services.TaldeVik.Shdsl.NoiseMargin noiseMargin)
        {
            switch (noiseMargin)
            {
                case DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.Normal: return Normal;
                case DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.HighSpeed: return HighSpeed;
                // Every value other than Normal or HighSpeed lands here.
                default: return Reliable;
            }
        }

        public override string ToString()
        {
            return m_description;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            // The exact-type check above keeps a derived type from comparing equal on its
            // description alone.
            return Equals((NoiseMargin)obj);
        }

        protected bool Equals(NoiseMargin other)
        {
            return string.Equals(m_description, other.m_description);
        }

        public override int GetHashCode()
        {
            return m_description.GetHashCode();
        }

        public static NoiseMargin Reliable { get; } = new NoiseMargin("Reliable");

        public static NoiseMargin Normal { get; } = new NoiseMargin("Normal");

        public static NoiseMargin HighSpeed { get; } = new NoiseMargin("High speed");
    }
}
