/*
 * Groups ports under one named aggregate and keeps a two-way link: each added port's
 * AggregatingPort points back here, and ClearPorts removes that back-link before emptying the
 * list.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class AggregatePort
    {
        private readonly List<Port> m_aggregatedPorts = new List<Port>();

        public AggregatePort(TypedSinglePortName name)
        {
            Name = name;
        }

        /// <summary>
        /// Duplicates are not checked, so adding a port twice lists it twice.
        /// </summary>
        public void AddPort(Port port)
        {
            port.AggregatingPort = this;
            m_aggregatedPorts.Add(port);
        }


        public void ClearPorts()
        {
            foreach (var port in m_aggregatedPorts)
            {
                port.AggregatingPort = null;
            }
            m_aggregatedPorts.Clear();
        }


        public TypedSinglePortName Name { get; }
        public IEnumerable<Port> AggregatedPorts => m_aggregatedPorts;
    }
}
