/*
 * Abstract base for link rates; conversions test its runtime subtype.
 */
namespace DorroZa.Services.TaldeVik.Shdsl
{
    public abstract class LinkRate
    {
    }
}
