namespace DorroZa.Common
{
    /// <summary>
    /// An object containing a interface's network information.
    /// </summary>
    public class InterfaceDescriptor
    {
        /// <summary>
        /// The addresses.
        /// </summary>
        public CidrAddress[] Addresses {
            // Holds only IPv4 unicast addresses that are not loopback, as filled in by
            // LocalInterface.
            get; set;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets the adapter description.
        /// </summary>
        /// <value>The adapter description.</value>
        public string AdapterDescription { get; set; }

        /// <summary>
        /// The L2 address.
        /// </summary>
        public MacAddress Mac {
            get; set;
        }

        /// <summary>
        /// Gets the PhysicalLayer.
        /// </summary>
        /// <value>The physical type.</value>
        public PhysicalLayer PhysicalLayer {
            // LocalInterface always sets this to Unknown.
            get; set;
        }
    }
}
