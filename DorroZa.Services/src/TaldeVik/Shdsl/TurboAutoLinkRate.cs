namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// A link rate to allow turbo modems to agree on an achievable connection speed.
    /// </summary>
    public class TurboAutoLinkRate : LinkRate
    {
    }
}
