using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    public static class StpUtils
    {
        /// <summary>
        /// The port part of an stp-port context path: the qualified name in lower case without
        /// spaces and with "_" for "/", for example "ETH 1/2" gives "eth1_2", since a prompt path
        /// segment holds no slash.
        /// </summary>
        public static string PortToContextString(this SingleTaldeVikPortName portName)
        {
            return portName.QualifiedName.ToLower().Replace(" ", "").Replace('/', '_');
        }
    }
}
