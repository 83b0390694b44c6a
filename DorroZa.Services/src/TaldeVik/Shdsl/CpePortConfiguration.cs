/*
 * Port configuration that adds nothing to the fields of its base type.
 */
namespace DorroZa.Services.TaldeVik.Shdsl
{
    public class CpePortConfiguration : PortConfiguration
    {
    }
}
