/*
 * Builds the fixed set of FRNT-mode entries offered for filtering network nodes, each pairing a
 * mode with a predicate over INetworkNode. The Filter override yields three FrntFilterInstance
 * objects whose expressions come from MakeFilter or MakeFilterForDisabled. Each instance exposes a
 * label and compares equal to another by that label.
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
    public class FrntFilter
        : FilterBase<FrntFilterInstance>
    {
        public FrntFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        /// <summary>
        /// The nodes argument is never read, so the same three entries come back for empty input.
        /// </summary>
        protected override IEnumerable<FrntFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // Three fixed entries are offered regardless of the nodes; Unknown has no entry of its
            // own and is folded into Disabled.
            yield return new FrntFilterInstance(FrntMode.Disabled, MakeFilterForDisabled());
            yield return new FrntFilterInstance(FrntMode.FocalPoint, MakeFilter(FrntMode.FocalPoint));
            yield return new FrntFilterInstance(FrntMode.Member, MakeFilter(FrntMode.Member));
        }

        private IFilterExpression MakeFilter(FrntMode frntMode)
        {
            // A null node, or one that is not IVendorDeviceNode, gives a null mode through the ?.
            // access, and null compares unequal to any FrntMode, so such nodes match no entry.
            return new FilterExpression(
                node => ((node as IVendorDeviceNode)?.FRNTMode == frntMode)
            );
        }

        private IFilterExpression MakeFilterForDisabled()
        {
            // Matches a mode of Disabled or None, so the Disabled entry also collects None nodes.
            return new FilterExpression(
                node => ((node as IVendorDeviceNode)?.FRNTMode == FrntMode.Disabled) ||
                        ((node as IVendorDeviceNode)?.FRNTMode == FrntMode.None)
            );
        }
    }


    public class FrntFilterInstance
        : Base
    {
        /// <summary>
        /// Read only by ModeLabel, through which both display and equality go.
        /// </summary>
        private readonly FrntMode m_frntMode;

        public FrntFilterInstance(
            FrntMode frntMode,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            m_frntMode = frntMode;

            // A null expression raises ArgumentNullException.
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");
        }

        public string ModeLabel
        {
            get
            {
                // The default branch labels Disabled, Unknown and any other value as "Disabled".
                switch (m_frntMode)
                {
                    default:
                        return "Disabled";

                    case FrntMode.FocalPoint:
                        return "Focal point";

                    case FrntMode.Member:
                        return "Member";

                }
            }
        }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            // An exact runtime type match is required, so a subclass instance never equals a plain
            // FrntFilterInstance, even with the same label.
            if (obj.GetType() != GetType())
                return false;

            // Equality compares labels, so modes that share the "Disabled" label count as one
            // entry.
            return ModeLabel.Equals(((FrntFilterInstance)obj).ModeLabel);
        }
    }

}
