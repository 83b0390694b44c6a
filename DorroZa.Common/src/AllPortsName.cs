/*
 * A port name that stands for all ports; its text form is ALL.
 */
namespace DorroZa.Common
{
    public class AllPortsName : BasePortName
    {
        public override string ToString()
        {
            return "ALL";
        }
    }
}
