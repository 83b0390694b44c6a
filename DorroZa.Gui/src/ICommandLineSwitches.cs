/*
 * Read-only set of parsed command-line switches covering logging, simulation start, the initial
 * project and feature flags.
 */
using log4net.Core;

namespace DorroZa.Gui
{
    public interface ICommandLineSwitches
    {
        /// <summary>
        /// A log4net Level that sets the logging threshold.
        /// </summary>
        Level LogLevel { get; }
        string LogDirectory { get; }
        bool TraceUi { get; }
        bool ShowHelp { get; }
        bool RunSimulation { get; }
        string InitialSimulationFile { get; }
        bool EmitCliTrafficToLog { get; }
        string InitialProjectPath { get; }
        bool ShowWatermarks { get; }
        bool ExperimentalFeatures { get; }
        bool LogToDebugStream { get; }
        bool DevVersionIs4X { get; }
    }
}
