/*
 * Adapts a network port for display. It exposes the port's name and dual-homing flag, and derives
 * aggregate membership from whether a parent aggregate port was supplied. The factory passes both
 * values straight through.
 */
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface IPortViewModel
    {
        SingleTaldeVikPortName PortName { get; }

        bool IsDualhoming { get; }

        bool IsAggregated { get; }

        string ParentPortDescription { get; }
    }

    public class PortViewModel : IPortViewModel
    {
        private readonly Port m_port;
        private readonly AggregatePort m_parentPort;

        /// <summary>
        /// parentPort may be null, which means the port is not part of an aggregate. Only port is
        /// checked for null.
        /// </summary>
        public PortViewModel(Port port, AggregatePort parentPort)
        {
            if (port == null) throw new System.ArgumentNullException(nameof(port));

            m_port = port;
            m_parentPort = parentPort;
        }

        public SingleTaldeVikPortName PortName => m_port.Name;

        public bool IsAggregated => m_parentPort != null;

        public bool IsDualhoming => m_port.IsDualHomingPort;

        /// <summary>
        /// Returns an empty string for a stand-alone port. Otherwise it names the parent aggregate,
        /// for example "Part of aggregate " followed by the aggregate's name.
        /// </summary>
        public string ParentPortDescription => !IsAggregated ? "" : $"Part of aggregate {m_parentPort.Name}";
    }

    public class PortViewModelFactory : IPortViewModelFactory
    {
        public IPortViewModel Create(Port port, AggregatePort parentPort)
        {
            return new PortViewModel(port, parentPort);
        }
    }
}
