namespace DorroZa.Common
{
    public static class CidrAddresses
    {
        /// <summary>
        /// IPv4 link-local range.
        /// </summary>
        public static CidrAddress LinkLocalNetwork { get; } = new CidrAddress("169.254.0.0/16");
    }
}
