namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp
{
    /// <summary>
    /// <para>Microsoft Point-to-Point Encryption (MPPE).</para>
    /// <para>MPPE requires that authentication is performed using MS-CHAPv1 or MS-CHAPv2. MSCHAPv1 is not available when on FIPS and MPPE is not available when on CC.</para>
    /// <para>Length is the key length, it can be 40 or 128-bits. If this parameter is omitted, no encryption will be activated.</para>
    /// <para>When the device is configured as PPPoE client and it allows other users behind this device to access the attached device in client mode, e.g. mode {none}, it is needed to turn MPPE off. Otherwise, only users on the SWITCH can access the attached device, because the MPPE key on this device is preset while the one on the attached device is randomly negotiated.</para>
    /// <para>MPPE status of the link: number of MPPE bits and travelling direction, receive or send. If this parameter is omitted, MPPE is not in use.</para>
    /// </summary>
    public enum Crypto
    {
        /// <summary>
        /// No encryption will be activated
        /// </summary>
        None = 0,

        /// <summary>
        /// 40-bits of key length
        /// </summary>
        Mppe40 = 1,

        /// <summary>
        /// 128-bits of key length
        /// </summary>
        Mppe128 = 2,
    }
}
