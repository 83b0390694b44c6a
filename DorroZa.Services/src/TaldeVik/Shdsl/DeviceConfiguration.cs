using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// SHDSL settings of a whole device, keyed by port name; the service copies every entry in both
    /// directions without filtering.
    /// </summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// The configurations for each of the SHDSL labeled ports.
        /// </summary>
        /// <remarks>
        /// Implementors must also ensure that SHDSL is available for the given ports, even though we are accepting the port name.
        /// </remarks>
        public IDictionary<SingleTaldeVikPortName, PortConfiguration> PortConfigurations { get; set; }

        /// <summary>
        /// Whether or not the device is "Turbo SHDSL" capable.
        /// </summary>
        public bool IsTurboCapable { get; set; }
    }
}
