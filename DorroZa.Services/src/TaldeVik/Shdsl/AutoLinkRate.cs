namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// A link rate to allow the modems to agree on an achievable connection speed.
    /// </summary>
    public class AutoLinkRate : LinkRate
    {
    }
}
