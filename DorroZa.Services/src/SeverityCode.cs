/*
 * Severity levels: none, good and warning.
 */
namespace DorroZa.Services
{
    public enum SeverityCode
    {
        Nothing,
        Good,
        Warning
    }
}
