/*
 * A sample period option made of a time span and a display label. Equality and hashing use only
 * the time span, so two options with the same span but different labels are equal.
 */
using System;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class SamplePeriodLength
    {
        public SamplePeriodLength(TimeSpan value, string label)
        {
            if (label == null)
                throw new ArgumentNullException("label");

            Value = value;
            Label = label;
        }

        public TimeSpan Value { get; }
        public string Label { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance, even when their values match.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SamplePeriodLength)obj);
        }

        protected bool Equals(SamplePeriodLength other)
        {
            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
