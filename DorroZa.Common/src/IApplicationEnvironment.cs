/*
 * Exposes the file path of the running application's executable.
 */
namespace DorroZa.Common
{
    public interface IApplicationEnvironment
    {
        string ApplicationExecutablePath { get; }
    }
}
