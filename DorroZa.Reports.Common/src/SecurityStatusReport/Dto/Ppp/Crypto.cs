/*
 * Lists PPP encryption settings; None is zero, the enum's default value.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp
{
    public enum Crypto
    {
        None = 0,
        Mppe40 = 1,
        Mppe128 = 2
    }
}
