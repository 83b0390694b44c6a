/*
 * Hands an exception to a crash-dump service through a single Dump call.
 */
using System;

namespace DorroZa.Gui.CrashDump
{
    public interface IService
    {
        void Dump(Exception ex);
    }
}
