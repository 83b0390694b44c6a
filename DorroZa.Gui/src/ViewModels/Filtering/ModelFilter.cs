/*
 * Offers one filter choice for each distinct device model string. Filter keeps device nodes with a
 * non-blank model, sorts the model names, removes duplicates and wraps each in a
 * ModelFilterInstance. Each instance carries a predicate from MakeFilter and compares by model
 * text.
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
    public class ModelFilter
        : FilterBase<ModelFilterInstance>
    {
        public ModelFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        protected override IEnumerable<ModelFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            return nodes
                .OfType<IDeviceNode>()
                .Where(node => !string.IsNullOrEmpty(node.Model) && node.Model.Trim().Length > 0)
                .Select(node => node.Model)
                .OrderBy(model => model)
                .Distinct()
                .Select(model => new ModelFilterInstance(model, MakeFilter(model)));
        }

        private IFilterExpression MakeFilter(string model)
        {
            return new FilterExpression(
                node => (node as IDeviceNode)?.Model == model
            );
        }
    }

    public class ModelFilterInstance
        : Base
    {
        public ModelFilterInstance(
            string model,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            Model = model;
        }

        public string Model { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // The cast is guarded by the GetType check, and Model is non-null by construction.
            return Model.Equals(((ModelFilterInstance) obj).Model);
        }
    }
}
