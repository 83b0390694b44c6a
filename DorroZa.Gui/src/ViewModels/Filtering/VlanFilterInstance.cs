/*
 * One VLAN group in the filter tree. It implements IComparable so FilterBase inserts new VLANs at
 * their sorted position. Equality depends only on VlanId.
 */
using System;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class VlanFilterInstance : Base, IComparable
    {
        public VlanFilterInstance(
            int vlanId, IFilterExpression vlanExpression) : base(vlanExpression)
        {
            if (vlanExpression == null) throw new ArgumentNullException(nameof(vlanExpression));

            VlanId = vlanId;
        }

        public int VlanId { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (obj.GetType() != GetType()) return false;
            return VlanId == ((VlanFilterInstance)obj).VlanId;
        }

        /// <summary>
        /// The sign of the difference gives the order: 5 against 12 returns -7, so VLAN 5 sorts
        /// first.
        /// </summary>
        public int CompareTo(object obj)
        {
            return VlanId - ((VlanFilterInstance) obj).VlanId;
        }
    }
}
