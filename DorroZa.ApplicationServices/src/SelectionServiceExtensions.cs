/*
 * Convenience filters over a selection service's two selected-node collections, keeping only nodes
 * of type T through OfType, which also drops nulls. The As forms are deferred and reflect the
 * selection at the time they are enumerated; the array and list forms enumerate once and return a
 * copy fixed at call time.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public static class SelectionServiceExtensions
    {
        public static IEnumerable<T> SelectedNetworkNodesAs<T>(this ISelectionService selectionService) where T : INetworkNode
        {
            return selectionService.SelectedNetworkNodes.OfType<T>();
        }

        public static IEnumerable<T> SelectedLayeredNodesAs<T>(this ISelectionService selectionService) where T : INode
        {
            return selectionService.SelectedLayeredNodes.OfType<T>();
        }

        /// <summary>
        /// Use the copying forms when the selection may change while the result is in use, for
        /// example when Selection tags are edited inside a loop over it.
        /// </summary>
        public static T[] SelectedNetworkNodesAsArrayOf<T>(this ISelectionService selectionService) where T : INetworkNode
        {
            return selectionService.SelectedNetworkNodesAs<T>().ToArray();
        }

        public static T[] SelectedLayeredNodesAsArrayOf<T>(this ISelectionService selectionService) where T : INode
        {
            return selectionService.SelectedLayeredNodesAs<T>().ToArray();
        }

        public static IList<T> SelectedNetworkNodesAsListOf<T>(this ISelectionService selectionService) where T : INetworkNode
        {
            return selectionService.SelectedNetworkNodesAs<T>().ToList();
        }

        public static IList<T> SelectedLayeredNodesAsListOf<T>(this ISelectionService selectionService) where T : INode
        {
            return selectionService.SelectedLayeredNodesAs<T>().ToList();
        }
    }
}
