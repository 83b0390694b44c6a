namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// A link rate that is manually set.
    /// </summary>
    public class ManualLinkRate : LinkRate
    {
        /// <summary>
        /// The link rate in kb/s.
        /// </summary>
        public int KiloBitsPerSecond { get; set; }
    }
}
