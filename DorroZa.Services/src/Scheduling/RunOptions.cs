/*
 * Bit flags for running scheduled actions; RunOnUIThread is the only flag set.
 */
using System;

namespace DorroZa.Services.Scheduling
{
    [Flags]
    public enum RunOptions
    {
        Nothing = 0x0,
        RunOnUIThread = 0x1
    }
}
