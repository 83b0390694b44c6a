namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Routing
{
    /// <summary>
    /// Authentication method. Default value is {none}. Note! RIP version 2 supports both "plain-text" and "md5", but RIP version 1 supports only "plain-text". See the chapter <see cref="Routing"/> for more information.
    /// </summary>
    public enum RouterAuthentication
    {
        /// <summary>
        /// Only clear packets are accepted
        /// </summary>
        None = 0,

        /// <summary>
        /// Password is transferred in clear text
        /// </summary>
        PlainText = 1,

        /// <summary>
        /// Data authentication
        /// </summary>
        Md5 = 1 << 1
    }
}
