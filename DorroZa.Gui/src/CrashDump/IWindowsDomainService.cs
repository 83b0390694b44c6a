/*
 * Reports, as a read-only flag, whether the current user is logged on to one particular Windows
 * domain.
 */
namespace DorroZa.Gui.CrashDump
{
    public interface IWindowsDomainService
    {
        bool IsUserLoggedOnVelnotixDomain { get; }
    }
}
