/*
 * Writes a memory dump to a file whose name the caller passes in.
 */
namespace DorroZa.Gui.CrashDump
{
    public interface IMiniDumpService
    {
        void WriteMemoryDump(string fileName);
    }
}
