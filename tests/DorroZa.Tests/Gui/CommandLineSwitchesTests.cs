/*
 * Checks how CommandLineSwitches turns program arguments into settings. It covers every switch at
 * once, the two ways to enter simulation mode, the help switch, and rejection of malformed
 * switches. A rejected switch must be named in the first line of the help text.
 */
using log4net.Core;
using DorroZa.Gui;
using Xunit;

namespace DorroZa.Tests.Gui
{
    public class CommandLineSwitchesTests
    {
        [Fact]
        public void EverySwitchTurnsIntoWhatTheProgramReads()
        {
            // The last argument has no "--", so it is taken as the project to open. The other
            // eight switches each set one property.
            var switches = new CommandLineSwitches(new[]
            {
                "--log-level=debug", "--log-directory=C:\\Logs", "--trace-ui", "--log-cli-traffic", "--show-watermarks",
                "--experimental", "--log-to-debug-stream", "--dev-version-is-4x", "C:\\Projects\\Plant.prj"
            });

            Assert.False(switches.ShowHelp);
            Assert.Equal(Level.Debug, switches.LogLevel);
            Assert.Equal("C:\\Logs", switches.LogDirectory);
            Assert.True(switches.TraceUi);
            Assert.True(switches.EmitCliTrafficToLog);
            Assert.True(switches.ShowWatermarks);
            Assert.True(switches.ExperimentalFeatures);
            Assert.True(switches.LogToDebugStream);
            Assert.True(switches.DevVersionIs4X);
            Assert.Equal("C:\\Projects\\Plant.prj", switches.InitialProjectPath);
            // Stays false because neither simulation switch is among the arguments.
            Assert.False(switches.RunSimulation);
        }

        /// <summary>
        /// "--simulate" selects simulation with no file. "--simulated-network" takes its value with
        /// the surrounding quotes removed.
        /// </summary>
        [Theory]
        [InlineData("--simulate", null)]
        [InlineData("--simulated-network=\"Simulator Definitions\\ring.xml\"", "Simulator Definitions\\ring.xml")]
        public void SimulationSwitchesSelectSimulationMode(string argument, string expectedFile)
        {
            var switches = new CommandLineSwitches(new[] { argument });

            Assert.True(switches.RunSimulation);
            Assert.Equal(expectedFile, switches.InitialSimulationFile);
            Assert.False(switches.ShowHelp);
        }

        [Fact]
        public void HelpSwitchShowsTheSwitchDescriptions()
        {
            // "--help" shows help even after a valid switch. The descriptions document the network
            // switch with a FILE placeholder.
            var switches = new CommandLineSwitches(new[] { "--simulate", "--help" });

            Assert.True(switches.ShowHelp);
            Assert.Contains("--simulated-network=FILE", switches.ParameterDescriptions);
        }

        /// <summary>
        /// Three kinds of bad input: an unknown switch, an unknown log level, and a value given to
        /// a switch that takes none. A valid "--experimental" comes first each time.
        /// </summary>
        [Theory]
        [InlineData("--frobnicate")]
        [InlineData("--log-level=Loud")]
        [InlineData("--simulate=yes")]
        public void MalformedSwitchShowsHelpNamingIt(string argument)
        {
            var switches = new CommandLineSwitches(new[] { "--experimental", argument });

            Assert.True(switches.ShowHelp);
            // The first line of the help text quotes the offending argument. The usage text
            // follows it.
            Assert.Contains($"\"{argument}\"", switches.ParameterDescriptions.Split('\n')[0]);
            Assert.Contains("Usage:", switches.ParameterDescriptions);
        }
    }
}
