/*
 * Builds the text telling the operator which device, location and port to connect the PC to. It
 * adds a warning about redundant links when the template's topology graph contains a cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.ProjectTemplates;
using QuikGraph;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.InitialOperatorInstruction
{
	public class ViewModel : PageViewModelBase
	{
		private readonly WorkFlowContext m_workFlowContext;

		private string m_instruction;
		public ViewModel(WorkFlowContext workFlowContext)
		{
			if (workFlowContext == null) throw new ArgumentNullException(nameof(workFlowContext));

			m_workFlowContext = workFlowContext;
		}

		public override void OnPageShown()
		{
			// The text is rebuilt each time the page is shown, from the template stored in the
			// context. Instruction has no setter, so its change is raised here.
			m_instruction = $"Connect PC to {m_workFlowContext.ProjectTemplate.DorroZaConnection.Device.Description.Hostname}@" +
			               $"{m_workFlowContext.ProjectTemplate.DorroZaConnection.Device.Description.Location}, " +
			               $"port {m_workFlowContext.ProjectTemplate.DorroZaConnection.Port} before continuing." +
							(HasCyclesInTopology ? "\r\n\r\nMake sure all redundant connections (FRNT, RSTP, LACP, PAF) in the topology are broken before continuing." : "");
			RaisePropertyChanged(nameof(Instruction));
			AllowStepPage = true;
		}

		public string Instruction => m_instruction;

		private bool HasCyclesInTopology => DetectCycles(m_workFlowContext.ProjectTemplate.Graph);

		private bool DetectCycles(QuikGraph.IUndirectedGraph<IDevice, IConnection> graph)
		{
			return graph.Vertices.Any(v => DetectCycles(graph, v, new HashSet<IDevice>(), null));
		}

		/// <summary>
		/// Depth-first search from v: meeting a vertex already in memory means a cycle, and the
		/// edge back to parent is not followed. For a triangle A-B-C searched from A, C's neighbour
		/// A is already visited, so the result is true. For a path A-B, B's only neighbour is its
		/// parent, so the result is false.
		/// </summary>
		private bool DetectCycles(QuikGraph.IUndirectedGraph<IDevice, IConnection> graph, IDevice v, ISet<IDevice> memory, IDevice parent)
		{
			if (memory.Contains(v)) return true;
			memory.Add(v);
			return graph.AdjacentEdges(v).Select(e => e.GetOtherVertex(v)).Any(n => n != parent && DetectCycles(graph, n, memory, v));
		}
	}
}
