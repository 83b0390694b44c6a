/*
 * Writes measurement events one at a time and is disposed when finished.
 */
using System;
using DorroZa.Diagnostics;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMeasurementFileExporter : IDisposable
    {
        void Write(IMeasurementEvent @event);
    }
}
