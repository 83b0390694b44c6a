/*
 * Declares a single flag that tells whether the running software is a prerelease build.
 */
namespace DorroZa.ApplicationServices
{
    public interface IApplicationMetaDataService
    {
        bool IsPrereleaseSoftware { get; }
    }
}
