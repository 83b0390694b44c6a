namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp
{
    using System;

    /// <summary>
    /// Authentication protocol. If <see cref="MsChap"/> is enabled, it will prevail over <see cref="Chap"/>; if none of <see cref="Pap"/>, <see cref="Chap"/> or <see cref="MsChap"/> and <see cref="Auto"/> is enabled, authentication will not take place. Default value is {auto}.
    /// </summary>
    [Flags]
    public enum AuthProtocol
    {
        /// <summary>
        /// The protocol will be negotiated with the other side. In this case, MS-CHAPv1 and MS-CHAPv2 will have the same priority;
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Password authentication
        /// </summary>
        Pap = 1,

        /// <summary>
        /// Challenge-handshake authentication protocol
        /// </summary>
        Chap = 1 << 1,

        /// <summary>
        /// Microsoft CHAP version 1
        /// </summary>
        MsChap = 1 << 3,

        /// <summary>
        /// Microsoft CHAP version 2
        /// </summary>
        MsChapv2 = 1 << 2
    }
}
