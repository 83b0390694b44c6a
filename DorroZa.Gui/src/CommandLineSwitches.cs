/*
 * Turns the program's argument array into settings that are read through ICommandLineSwitches. The
 * constructor walks the arguments once. A bare argument becomes the project path, and anything
 * starting with "-" is split at its first "=" into a lower-cased name and an unquoted value, then
 * handed to Apply. Apply handles the three switches that need a value itself and looks every other
 * name up in a table of flags. Each rejected argument adds a line to an error list, and any error
 * turns on ShowHelp and puts those lines before the usage text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Core;

namespace DorroZa.Gui
{
    /// <summary>
    /// Parses the command line: switches are "--name" or "--name=value", and the one argument not
    /// starting with "-" is the project to open. An unknown or malformed switch sets ShowHelp, and
    /// ParameterDescriptions then starts with the reason.
    /// </summary>
    public class CommandLineSwitches : ICommandLineSwitches
    {
        /// <summary>
        /// This text is part of every run's ParameterDescriptions, placed after the error lines
        /// when there are any.
        /// </summary>
        private const string Usage =
            "Usage: DorroZa.Application.exe [switches] [project file]\r\n" +
            "\r\n" +
            "  --help                      Show this help and exit.\r\n" +
            "  --simulate                  Run against the simulator instead of real devices.\r\n" +
            "  --simulated-network=FILE    Simulate the network defined in FILE (implies --simulate).\r\n" +
            "  --log-level=LEVEL           Log level: Off, Fatal, Error, Warn, Info, Debug or All (default Warn).\r\n" +
            "  --log-directory=FOLDER      Write the log file to FOLDER.\r\n" +
            "  --log-to-debug-stream       Also send the log to the debug output stream.\r\n" +
            "  --log-cli-traffic           Write all CLI traffic with the devices to the log.\r\n" +
            "  --trace-ui                  Write WPF trace output to the log.\r\n" +
            "  --show-watermarks           Show watermarks in the user interface.\r\n" +
            "  --experimental              Enable experimental features.\r\n" +
            "  --dev-version-is-4x         Treat the special test firmware version as 4.x.\r\n" +
            "  project file                Open this project at start-up.";

        /// <summary>
        /// These are the candidates for --log-level, matched by name ignoring case, so "debug" and
        /// "DEBUG" both give Level.Debug.
        /// </summary>
        private static readonly Level[] s_levels =
            { Level.Off, Level.Fatal, Level.Error, Level.Warn, Level.Info, Level.Debug, Level.All };

        /// <summary>
        /// These switches take no value and only turn a property on, so giving one twice is
        /// harmless. Keys are compared after the name is lower-cased, so "-H" also reaches the "-h"
        /// entry.
        /// </summary>
        private static readonly Dictionary<string, Action<CommandLineSwitches>> s_flags =
            new Dictionary<string, Action<CommandLineSwitches>>
            {
                { "--help", s => s.ShowHelp = true },
                { "-h", s => s.ShowHelp = true },
                { "-?", s => s.ShowHelp = true },
                { "--simulate", s => s.RunSimulation = true },
                { "--log-to-debug-stream", s => s.LogToDebugStream = true },
                { "--log-cli-traffic", s => s.EmitCliTrafficToLog = true },
                { "--trace-ui", s => s.TraceUi = true },
                { "--show-watermarks", s => s.ShowWatermarks = true },
                { "--experimental", s => s.ExperimentalFeatures = true },
                { "--dev-version-is-4x", s => s.DevVersionIs4X = true },
            };

        public CommandLineSwitches(string[] args)
        {
            var errors = new List<string>();

            // A null array is treated as no arguments, which leaves no errors, ShowHelp false and
            // ParameterDescriptions equal to the usage alone.
            foreach (string arg in args ?? new string[0])
            {
                // Any argument starting with "-" goes through Apply as a switch, so a path
                // beginning with "-" is parsed as a switch name.
                if (!arg.StartsWith("-"))
                {
                    // The first bare argument wins; each later one is recorded as an error and
                    // does not replace it.
                    if (InitialProjectPath != null)
                        errors.Add($"Only one project file can be given: \"{arg}\".");
                    else
                        InitialProjectPath = arg;
                    continue;
                }

                // Only the first "=" splits, so "--log-directory=a=b" gives the name
                // "--log-directory" and the value "a=b". No "=" gives a null value, while a
                // trailing "=" gives an empty one.
                int separator = arg.IndexOf('=');
                string name = separator < 0 ? arg : arg.Substring(0, separator);
                string value = separator < 0 ? null : Unquote(arg.Substring(separator + 1));

                // Only the name is lower-cased, so values such as folders and file names keep
                // their case.
                string error = Apply(name.ToLowerInvariant(), value);
                // For example, "--foo" adds the line Unknown switch: "--foo".
                if (error != null)
                    errors.Add($"{error}: \"{arg}\".");
            }

            // Parsing goes on past errors, so every bad argument is listed and not just the first.
            if (errors.Count > 0)
                ShowHelp = true;

            ParameterDescriptions = errors.Count > 0
                ? string.Join("\r\n", errors) + "\r\n\r\n" + Usage
                : Usage;
        }

        /// <summary>
        /// Returns null when the switch was taken, otherwise why it was not.
        /// </summary>
        private string Apply(string name, string value)
        {
            switch (name)
            {
                // Both "--log-level" and "--log-level=" report a missing level.
                case "--log-level":
                    if (string.IsNullOrEmpty(value)) return "Missing log level";
                    // A name with no match leaves LogLevel null, which the next line turns into an
                    // error. When no --log-level switch is given at all, LogLevel also stays null.
                    LogLevel = s_levels.FirstOrDefault(l => string.Equals(l.Name, value, StringComparison.OrdinalIgnoreCase));
                    return LogLevel == null ? "Unknown log level" : null;
                case "--log-directory":
                    if (string.IsNullOrEmpty(value)) return "Missing log folder";
                    LogDirectory = value;
                    return null;
                // Setting RunSimulation here is what makes this switch imply --simulate.
                case "--simulated-network":
                    if (string.IsNullOrEmpty(value)) return "Missing simulation file";
                    InitialSimulationFile = value;
                    RunSimulation = true;
                    return null;
            }

            // Only names that are not one of the three value switches above reach this point.
            Action<CommandLineSwitches> setFlag;
            if (!s_flags.TryGetValue(name, out setFlag))
                return "Unknown switch";
            // An empty value still counts as a value: "--simulate=" is rejected, whereas for a
            // value switch an empty value reads as missing.
            if (value != null)
                return "This switch takes no value";
            setFlag(this);
            return null;
        }

        /// <summary>
        /// Quotes survive when the value comes from a shortcut or script that quoted only the value.
        /// </summary>
        private static string Unquote(string value)
        {
            // For example, the value "\"C:\\Logs\"" becomes C:\Logs, and "\"\"" becomes empty,
            // which the value switches then report as missing. A lone quote character, or a value
            // quoted on one side only, is left as it is.
            return value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"")
                ? value.Substring(1, value.Length - 2)
                : value;
        }

        /// <summary>
        /// The text the help dialog shows: the reasons for any rejected switch, then the usage.
        /// </summary>
        public string ParameterDescriptions { get; }

        public Level LogLevel { get; private set; }
        public string LogDirectory { get; private set; }
        public bool TraceUi { get; private set; }
        public bool ShowHelp { get; private set; }
        public bool RunSimulation { get; private set; }
        public string InitialSimulationFile { get; private set; }
        public bool EmitCliTrafficToLog { get; private set; }
        public string InitialProjectPath { get; private set; }
        public bool ShowWatermarks { get; private set; }
        public bool ExperimentalFeatures { get; private set; }
        public bool LogToDebugStream { get; private set; }
        public bool DevVersionIs4X { get; private set; }
    }
}
