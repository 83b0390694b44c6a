namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// Live state of one SHDSL port.
    /// </summary>
    public class PortStatus
    {
        /// <summary>
        /// Whether or not the port is connected with a link.
        /// </summary>
        public bool IsLinkUp { get; set; }
    }
}
