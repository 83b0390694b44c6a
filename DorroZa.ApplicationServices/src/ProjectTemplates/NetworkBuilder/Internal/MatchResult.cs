using System.Collections.Generic;
using System.Windows;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using Point = System.Windows.Point;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    /// <summary>
    /// Result of matching: whether the topology fits, which template device each model node maps
    /// to, and where to place the DorroZa node.
    /// </summary>
    public class MatchResult
    {
        public MatchResult(bool isSuccess, IDictionary<IDeviceNode, IDevice> matchedDeviceTemplates, Point dorroZaPosition)
        {
            IsSuccess = isSuccess;
            MatchedDeviceTemplates = matchedDeviceTemplates;
            DorroZaPosition = dorroZaPosition;
        }
    
        public bool IsSuccess { get; }
        /// <summary>
        /// Filled in during matching even when it fails, so on failure it holds only the nodes
        /// reached before the first mismatch.
        /// </summary>
        public IDictionary<IDeviceNode, IDevice> MatchedDeviceTemplates { get; set; }
        public Point DorroZaPosition { get; }
    }
}
