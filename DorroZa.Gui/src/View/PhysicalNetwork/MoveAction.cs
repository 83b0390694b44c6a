/*
 * Records an undoable move of several network nodes as one position offset per node, and replays
 * it on the live graph area. Each step looks up the vertex control whose view model wraps the node
 * and shifts that control's current position. The result therefore depends on where the vertex
 * sits when the step is called, not on stored absolute coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Gui.View.PhysicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.View.PhysicalNetwork
{
	public class MoveAction : IAction
	{
		private readonly TopologyGraphLayout m_graphArea;
		private readonly IEnumerable<KeyValuePair<INetworkNode, Delta>> m_differences;

		public MoveAction(TopologyGraphLayout graphArea, IEnumerable<KeyValuePair<INetworkNode, Delta>> differences)
		{
			if (graphArea == null) throw new System.ArgumentNullException(nameof(graphArea));

			m_graphArea = graphArea; m_differences = differences;
		}

		public void Redo()
		{
			// Reapply the differences
			foreach (var nodeDifference in m_differences)
			{
				var vertexControl = FindVertexControl(nodeDifference.Key);
				if (vertexControl != null)
				{
					var currentPosition = vertexControl.GetPosition();
					// Redo subtracts the offset and Undo adds it. With offset (10, 5), a vertex at
					// (100, 100) moves to (90, 95) and then back.
					var newPosition = new Point(currentPosition.X - nodeDifference.Value.X, currentPosition.Y - nodeDifference.Value.Y);
					vertexControl.SetPosition(newPosition);
				}
			}
		}

		public void Undo()
		{
			// Restore the positions
			foreach (var nodeDifference in m_differences)
			{
				var vertexControl = FindVertexControl(nodeDifference.Key);
				if (vertexControl != null)
				{
					var currentPosition = vertexControl.GetPosition();
					var newPosition = new Point(currentPosition.X + nodeDifference.Value.X, currentPosition.Y + nodeDifference.Value.Y);
					vertexControl.SetPosition(newPosition);
				}
			}
		}

		private GraphX.Controls.VertexControl FindVertexControl(INetworkNode node)
		{
			// Matches the wrapped node model by reference. A node that is no longer in the area
			// yields null and is skipped.
			return m_graphArea.VertexList.FirstOrDefault(kvp => kvp.Key.NodeModel == node).Value;
		}
	}
}
