namespace DorroZa.Common
{
    /// <summary>
    /// Common base for the port name kinds below.
    /// </summary>
    public abstract class BasePortName
    {
        protected BasePortName()
        {
        }
    }
}
