/*
 * One location group in the filter tree. It stores the location value and its display label, both
 * required non-null along with the filter expression.
 */
using System;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class LocationFilterInstance : Base
    {
        public LocationFilterInstance(string location, string label, IFilterExpression filterExpression)
            : base(filterExpression)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (label == null) throw new ArgumentNullException(nameof(label));
            if (filterExpression == null) throw new ArgumentNullException(nameof(filterExpression));

            Location = location;
            Label = label;
        }

        public string Location { get; }

        public string Label { get; }

        /// <summary>
        /// Equal only for the same runtime type with ordinal, case-sensitive Location and Label. If
        /// a location's spelling changes from "Lab" to "LAB", the old item is removed and a new one
        /// is added.
        /// </summary>
        public override bool Equals(Base obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (obj.GetType() != GetType()) return false;
            return Location.Equals(((LocationFilterInstance) obj).Location) &&
                   Label.Equals(((LocationFilterInstance) obj).Label);
        }
    }
}
