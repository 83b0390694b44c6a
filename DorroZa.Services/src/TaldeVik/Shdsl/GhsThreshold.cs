namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// G.hs frame buffering delay threshold of a port.
    /// </summary>
    public enum GhsThreshold
    {
        Disabled,
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Required SNR margin of a CO port.
    /// </summary>
    public enum NoiseMargin
    {
        Reliable,
        Normal,
        HighSpeed
    }
}
