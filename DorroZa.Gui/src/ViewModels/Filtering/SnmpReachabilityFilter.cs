/*
 * Offers three fixed filter choices for a device's SNMP reachability: accessible, inaccessible and
 * unknown. Filter ignores the nodes and yields one SnmpReachabilityFilterInstance per state, each
 * with a predicate from MakeFilter. Each instance turns its state into a label and compares
 * choices by that label.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;


namespace DorroZa.Gui.ViewModels.Filtering
{
    public class SnmpReachabilityFilter
        : FilterBase<SnmpReachabilityFilterInstance>
    {
        public SnmpReachabilityFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        protected override IEnumerable<SnmpReachabilityFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // The nodes do not affect the list; the three choices always appear in this order.
            yield return new SnmpReachabilityFilterInstance(AccessibilityState.Accessible, MakeFilter(AccessibilityState.Accessible));
            yield return new SnmpReachabilityFilterInstance(AccessibilityState.Inaccessible, MakeFilter(AccessibilityState.Inaccessible));
            yield return new SnmpReachabilityFilterInstance(AccessibilityState.Unknown, MakeFilter(AccessibilityState.Unknown));
        }

        private IFilterExpression MakeFilter(AccessibilityState accessibilityState)
        {
            return new FilterExpression(
                node => (node as IDeviceNode)?.SNMPReachable == accessibilityState
            );
        }
    }

    public class SnmpReachabilityFilterInstance
        : Base
    {
        /// <summary>
        /// Only the label derived from this state is exposed.
        /// </summary>
        private readonly AccessibilityState m_accessibilityState;

        public SnmpReachabilityFilterInstance(
            AccessibilityState accessibilityState,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            m_accessibilityState = accessibilityState;
        }

        public string SnmpReachableLabel
        {
            get
            {
                switch (m_accessibilityState)
                {
                    // Unknown and any other state outside the two named cases fall to this branch
                    // and read "Unknown".
                    default:
                        return "Unknown";

                    case AccessibilityState.Accessible:
                        return "Yes";

                    case AccessibilityState.Inaccessible:
                        return "No";
                }
            }
        }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // Because equality compares labels, every state that reads "Unknown" counts as the
            // same choice.
            return SnmpReachableLabel.Equals(((SnmpReachabilityFilterInstance)obj).SnmpReachableLabel);
        }
    }
}
