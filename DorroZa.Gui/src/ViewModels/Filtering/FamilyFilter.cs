/*
 * Offers one filter choice for each distinct device family name. Filter collects the non-blank
 * family strings of device nodes, sorts them, removes duplicates and wraps each in a
 * FamilyFilterInstance. Each instance carries a predicate from MakeFilter that matches devices
 * with exactly that family.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class FamilyFilter
        : FilterBase<FamilyFilterInstance>
    {
        public FamilyFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        protected override IEnumerable<FamilyFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            return nodes
                .OfType<IDeviceNode>()
                .Where(node => !string.IsNullOrEmpty(node.Family) && node.Family.Trim().Length > 0)
                .Select(node => node.Family)
                .OrderBy(family => family)
                .Distinct()
                .Select(family => new FamilyFilterInstance(family, MakeFilter(family)));
        }

        private IFilterExpression MakeFilter(string family)
        {
            return new FilterExpression(
                node => (node as IDeviceNode)?.Family == family
            );
        }
    }

    public class FamilyFilterInstance
        : Base
    {
        public FamilyFilterInstance(
            string family,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (family == null)
                throw new ArgumentNullException("family");

            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            Family = family;
        }

        public string Family { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // The GetType check above makes the cast safe to perform. Family is non-null by
            // construction.
            return Family.Equals(((FamilyFilterInstance) obj).Family);
        }
    }
}
