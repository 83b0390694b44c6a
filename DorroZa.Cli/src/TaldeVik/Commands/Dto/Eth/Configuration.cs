/*
 * Holds per-port Ethernet settings: speed and type as raw strings, ingress and egress limits, an
 * optional aggregating parent port and an enabled flag. Configuration groups these entries as a
 * sequence of ports.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
	public class PortConfiguration
	{
        /// <summary>
        /// Every argument is stored as given with no null checks, so aggregatingParentPort may be
        /// null.
        /// </summary>
        public PortConfiguration(SingleTaldeVikPortName portName, string speed, string type, IngressPortSpeedLimit ingressLimit, PortSpeedLimit egressLimit, SingleTaldeVikPortName aggregatingParentPort, bool isEnabled)
        {
            PortName = portName;
            Speed = speed;
            Type = type;
            IngressLimit = ingressLimit;
            EgressLimit = egressLimit;
            AggregatingParentPort = aggregatingParentPort;
            IsEnabled = isEnabled;
        }

        public SingleTaldeVikPortName PortName { get; set; }
        public string Speed { get; set; }
        public string Type { get; set; }
        public PortSpeedLimit EgressLimit { get; set; }
        public IngressPortSpeedLimit IngressLimit { get; set; }
        //can be null
        public SingleTaldeVikPortName AggregatingParentPort { get; set; }
        public bool IsEnabled { get; set; }
	}

	public class Configuration
    {
		/// <summary>
		/// Ports stays null until it is assigned.
		/// </summary>
		public IEnumerable<PortConfiguration> Ports { get; set; }
	}
}
