/*
 * Declares a settings schema and applying named settings to vendor nodes, where a function
 * computes each value for each target.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common.GeneralSettings;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public interface IGeneralSettings
    {
        ISchema Schema { get; }
        void Apply(IEnumerable<IVendorDeviceNode> targets, IDictionary<string, Func<IVendorDeviceNode, object>> settings);
    }
}
