/*
 * Offers exactly two filter choices, newly detected and not newly detected, based on the
 * NewlyDetected tag of device nodes. The set of choices is fixed. MakeFilter builds the predicate
 * for each choice, and NewlyDetectedFilterInstance compares choices by their flag.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;


namespace DorroZa.Gui.ViewModels.Filtering
{
    public class NewlyDetectedFilterInstance
        : Base
    {
        public NewlyDetectedFilterInstance(
            bool newlyDetected,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            NewlyDetected = newlyDetected;
        }

        public bool NewlyDetected { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // Only the flag decides equality, so any two true choices are equal.
            return NewlyDetected == ((NewlyDetectedFilterInstance)obj).NewlyDetected;
        }
    }


    public class NewlyDetectedFilter
        : FilterBase<NewlyDetectedFilterInstance>
    {
        public NewlyDetectedFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        protected override IEnumerable<NewlyDetectedFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // The nodes argument is ignored, so both choices appear even when the network is
            // empty.
            yield return new NewlyDetectedFilterInstance(true, MakeFilter(true));
            yield return new NewlyDetectedFilterInstance(false, MakeFilter(false));
        }

        private IFilterExpression MakeFilter(bool isNewlyDetected)
        {
            return new FilterExpression(
                node => ((node as IDeviceNode)?.GetAttachedObject<ITagHolder>().HasTag(CommonTags.NewlyDetected) ?? false) == isNewlyDetected
            );
        }
    }
}
