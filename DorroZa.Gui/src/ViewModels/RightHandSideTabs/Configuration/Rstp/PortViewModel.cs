/*
 * Represents one STP port of a device in the RSTP editor, with editable enable and admin-edge
 * flags that raise change notifications. A port counts as aggregated when a parent aggregate port
 * was supplied. In that case it also offers a text naming that aggregate. New instances start
 * enabled with admin edge off. The factory passes both ports straight to the constructor.
 */
using System;

using AggregatePort = DorroZa.Services.TaldeVik.Stp.AggregatePort;
using Port = DorroZa.Services.TaldeVik.Stp.Port;
using SingleTaldeVikPortName = DorroZa.Common.SingleTaldeVikPortName;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
	public class PortViewModel : WeViewModelBase, IPortViewModel
	{
		public PortViewModel(Port port, AggregatePort parentPort)
		{
			if(port == null)
				throw new ArgumentNullException("port");

			m_port			= port;
			// parentPort may be null, which means the port belongs to no aggregate. IsAggregated
			// and ParentPortDescription both test for this.
			m_parentPort	= parentPort;
			Enable			= true;
			AdminEdge		= false;
		}
		
		public SingleTaldeVikPortName PortName
		{
			get { return m_port.Name; }
		}

		public bool Enable
		{
			get { return m_enable; }
			set
			{
				if (m_enable == value)
					return;
				m_enable = value;
				RaisePropertyChanged("Enable");
			}
		}

		public bool AdminEdge
		{
			get { return m_adminEdge; }
			set
			{
				if (m_adminEdge == value)
					return;
				m_adminEdge = value;
				RaisePropertyChanged("AdminEdge");
			}
		}

		public bool IsAggregated
		{
			get { return m_parentPort != null; }
		}

		public string ParentPortDescription
		{
			get
			{
				if (!IsAggregated)
					return "";

				// For a member whose aggregate's Name formats as X, this gives "Part of aggregate
				// X". A port that is not aggregated gets an empty string.
				return string.Format("Part of aggregate {0}", m_parentPort.Name);
			}
		}

		private readonly Port			m_port;
		private readonly AggregatePort	m_parentPort;
		private bool					m_enable;
		private bool					m_adminEdge;
	}

	public class PortViewModelFactory : IPortViewModelFactory
	{
		/// <summary>
		/// Create a IPortViewModel
		/// </summary>
		/// <param name="port">Port instance</param>
		/// <param name="parentPort">AggregatedPort instance</param>
		public IPortViewModel Create(Port port, AggregatePort parentPort)
		{
			return new PortViewModel(port, parentPort);
		}
	}
}
