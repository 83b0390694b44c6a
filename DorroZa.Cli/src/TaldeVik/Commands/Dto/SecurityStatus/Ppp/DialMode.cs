namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp
{
    using System;

    /// <summary>
    /// Dial mode of this connection. To support null modem mode, both "in" and "out" are allowed. Default value is {in}.
    /// </summary>
    [Flags]
    public enum DialMode
    {
        /// <summary>
        /// Null modem
        /// </summary>
        NullModem = 0,

        /// <summary>
        /// Incoming conenction
        /// </summary>
        In = 1,

        /// <summary>
        /// Outgoing connection
        /// </summary>
        Out = 1 << 1
    }
}
