namespace DorroZa.Common
{
    /// <summary>
    /// A 4.x port name written without a type word ("3", "1/2", "2-4"); it takes a type from the
    /// elements before it in a list, or from the caller.
    /// </summary>
    public abstract class UntypedPortName : BasePortName
    {
        protected UntypedPortName(string portNumberPrefix)
        {
            PortNumberPrefix = portNumberPrefix;
        }

        public string PortNumberPrefix { get; }
    }
}
