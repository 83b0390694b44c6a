namespace DorroZa.Common
{
    /// <summary>
    /// A single port of a known type. Names without a firmware-specific syntax show their text in
    /// both the qualified and the unqualified form.
    /// </summary>
    public abstract class TypedSinglePortName : TypedPortName
    {
        protected TypedSinglePortName(PortType type, string portNumberPrefix)
            : base(type, portNumberPrefix)
        {
        }

        public virtual string UnqualifiedName => ToString();

        public virtual string QualifiedName => ToString();
    }
}
