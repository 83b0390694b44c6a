namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    /// <summary>
    /// ENUMERATION REPRESENTING SUPPORTED PHYSICAL LAYERS.
    /// </summary>
    public enum PhysicalLayer
    {
        /// <summary>
        /// Stored numerically in version 1.6 files, so existing values must not be renumbered.
        /// </summary>
        EthernetCopper = 0,
        EthernetFiber = 1,
        DslCable = 2,
        Unknown = 3
    }
}
