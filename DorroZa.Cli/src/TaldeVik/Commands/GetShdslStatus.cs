/*
 * Collects SHDSL configuration and link state for every DSL port. Execute must start at "/" and
 * moves into "/config". There it reads device capabilities from one "do show system" output and
 * lists DSL ports from "do show ports". It reads the PAF setting from the first port, then enters
 * each port's context in turn to read its settings. Link state comes from a second "do show
 * ports". Each helper that enters a port context unwinds back to "/config" before returning, so
 * the next helper's ContextMustBe check holds. Execute's finally block unwinds to "/" even after
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class GetShdslStatus : Command<Dto.Shdsl.Status>
    {
        public override Dto.Shdsl.Status Execute()
        {
            ContextMustBe("/");
            GoToContext("/config");

            try
            {
                var deviceCapabilities = GetDeviceCapabilities();
                // Sorting by slot then number makes First() in the PAF lookup pick the
                // lowest-numbered port.
                var dslPorts = FindDslPorts()
                    .OrderBy(name => name.Slot)
                    .ThenBy(name => name.Number)
                    .ToList();
                Dto.Shdsl.DeviceConfiguration deviceConfiguration;
                if (deviceCapabilities.HasFlag(Capabilities.Paf))
                {
                    var pafCapableDeviceConfiguration = new Dto.Shdsl.PafCapableDeviceConfiguration();
                    // First() throws when no DSL port was found.
                    pafCapableDeviceConfiguration.Paf = GetPafSettings(dslPorts.First());
                    deviceConfiguration = pafCapableDeviceConfiguration;
                }
                else
                {
                    deviceConfiguration = new Dto.Shdsl.DeviceConfiguration();
                }
                // Each GetPortConfiguration call leaves the session back in "/config", so the next
                // port's call starts from the context it requires.
                deviceConfiguration.PortConfigurations = dslPorts.ToDictionary(
                    dslPort => dslPort,
                    dslPort => GetPortConfiguration(dslPort, deviceCapabilities.HasFlag(Capabilities.Turbo))
                );
                deviceConfiguration.IsTurboCapable = deviceCapabilities.HasFlag(Capabilities.Turbo);

                // This output is fetched once and searched for every port's link state.
                var output = Exec("do show ports");
                return new Dto.Shdsl.Status()
                {
                    PortStatuses = dslPorts.ToDictionary(
                        dslPort => dslPort,
                        dslPort => new Dto.Shdsl.PortStatus()
                        {
                            IsLinkUp = GetIsLinkUp(dslPort, output)
                        }
                    ),
                    Configuration = deviceConfiguration
                };
            }
            finally
            {
                // Runs on success and on failure, aborting contexts one by one until the session
                // is back at the root context it was required to start in.
                while (Session.CurrentContext.Path != "/")
                {
                    AbortContext();
                }
            }
        }

        /// <summary>
        /// Takes the third whitespace-separated column of the first line that starts with the
        /// port's name. For "DSL 1/1  UP ..." that gives "UP". First() throws if no line
        /// matches.
        /// </summary>
        private bool GetIsLinkUp(Common.SingleTaldeVikPortName dslPort, IList<string> output)
        {
            return output
                .Where(line => line.StartsWith(dslPort.QualifiedName, StringComparison.OrdinalIgnoreCase))
                .Select(line => Regex.Split(line, "\\s+")[2])
                .First() == "UP";
        }

        /// <summary>
        /// Enters the first DSL port's context and reads its "paf" value, which Execute stores as
        /// the device-wide Paf setting.
        /// </summary>
        private bool GetPafSettings(Common.SingleTaldeVikPortName firstDslPort)
        {
            ContextMustBe("/config");
            Exec($"port {firstDslPort.QualifiedName}");

            try
            {
                return ShowBoolProperty("paf");
            }
            finally
            {
                while (Session.CurrentContext.Path != "/config")
                {
                    AbortContext(false);
                }
            }
        }

        private Dto.Shdsl.PortConfiguration GetPortConfiguration(Common.SingleTaldeVikPortName portName, bool isTurboCapable)
        {
            ContextMustBe("/config");
            try
            {
                Exec($"port {portName.QualifiedName}");

                Dto.Shdsl.PortConfiguration portConfiguration;
                // Only ports reporting CO get a link rate and noise margin; every other port is
                // treated as CPE and gets just the shared settings below.
                if (!IsCo())
                {
                    portConfiguration = new Dto.Shdsl.CpePortConfiguration();
                }
                else
                {
                    var coPortConfiguration = new Dto.Shdsl.CoPortConfiguration();
                    coPortConfiguration.LinkRate = GetLinkRate(portName, isTurboCapable);
                    coPortConfiguration.NoiseMargin = GetNoiseMargin();
                    portConfiguration = coPortConfiguration;
                }
                portConfiguration.GhsThreshold = GetGhsThreshold();
                portConfiguration.LowJitter = GetLowJitter();
                portConfiguration.Emf = GetEmf();
                portConfiguration.IsEnabled = GetIsEnabled();
                return portConfiguration;
            }
            finally
            {
                while (Session.CurrentContext.Path != "/config")
                {
                    AbortContext();
                }
            }
        }

        private bool GetIsEnabled()
        {
            return ShowBoolProperty("enable");
        }

        /// <summary>
        /// True only when the first output line equals "CO" case-insensitively; any other first
        /// line means CPE, and empty output makes First() throw.
        /// </summary>
        private bool IsCo()
        {
            var output = Exec("show co");
            return string.Equals(output.First(), "CO", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses the first output line that s_rxLinkRate matches. "2048k" gives a manual rate of
        /// 2048 kbit/s. "AUTO-5696K" fills the auto group and gives AutoLinkRate. A plain "AUTO"
        /// fills turboAuto.
        /// </summary>
        private Dto.Shdsl.LinkRate GetLinkRate(Common.TypedSinglePortName portName, bool isTurboCapable)
        {
            var output = Exec("show speed");
            var match = output
                .Select(line => s_rxLinkRate.Match(line))
                .Where(m => m.Success)
                .FirstOrDefault();
            // No matching line is an error that carries the whole "show speed" output.
            if (match == null)
            {
                throw new DorroZa.Cli.Commands.Exceptions.CommandErrorException(
                    $"Failed to discern the link rate for port {portName}",
                    output
                );
            }
            else
            {
                if (match.Groups["manualBitrate"].Success)
                {
                    var manualLinkRate = new Dto.Shdsl.ManualLinkRate();
                    manualLinkRate.KiloBitsPerSecond = int.Parse(match.Groups["manualBitrate"].Value);
                    return manualLinkRate;
                }
                else
                {
                    // turboAuto only counts on turbo-capable devices; elsewhere "AUTO" falls back
                    // to AutoLinkRate.
                    if (isTurboCapable && match.Groups["turboAuto"].Success)
                    {
                        return new Dto.Shdsl.TurboAutoLinkRate();
                    }
                    else
                    {
                        return new Dto.Shdsl.AutoLinkRate();
                    }
                }
            }
        }

        private Dto.Shdsl.NoiseMargin GetNoiseMargin()
        {
            // s_rxNoiseMargin matches any line starting with letters or hyphens, so in practice
            // the first such line decides, and First() throws if there is none.
            return Exec("show noise-margin")
                .Select(line => s_rxNoiseMargin.Match(line))
                .Where(m => m.Success)
                .Select(m => ParseNoiseMargin(m.Groups["mode"].Value))
                .First();
        }

        /// <summary>
        /// Matching is case-insensitive, and any text other than "reliable" or "high-speed" maps to
        /// Normal.
        /// </summary>
        private Dto.Shdsl.NoiseMargin ParseNoiseMargin(string text)
        {
            if (string.Equals(text, "reliable", StringComparison.OrdinalIgnoreCase))
            {
                return Dto.Shdsl.NoiseMargin.Reliable;
            }
            else
            {
                if (string.Equals(text, "high-speed", StringComparison.OrdinalIgnoreCase))
                {
                    return Dto.Shdsl.NoiseMargin.HighSpeed;
                }
                else
                {
                    return Dto.Shdsl.NoiseMargin.Normal;
                }
            }
        }

        private Dto.Shdsl.GhsThreshold GetGhsThreshold()
        {
            // For "G.HS Threshold: medium" the word "medium" is parsed case-insensitively by enum
            // name; Enum.Parse throws if it names no GhsThreshold member, and First() throws if no
            // line matches.
            return Exec("show ghs-threshold")
                .Select(line => s_rxGhsThreshold.Match(line))
                .Where(m => m.Success)
                .Select(m => (Dto.Shdsl.GhsThreshold)Enum.Parse(typeof(Dto.Shdsl.GhsThreshold), m.Groups["limit"].Value, true))
                .First();
        }

        private bool GetLowJitter()
        {
            return ShowBoolProperty("low-jitter");
        }

        private bool GetEmf()
        {
            return ShowBoolProperty("emf");
        }

        /// <summary>
        /// True only when the first line of "show &lt;name&gt;" is "enabled" in any case; any other
        /// text gives false, and empty output throws.
        /// </summary>
        private bool ShowBoolProperty(string propertyName)
        {
            return string.Equals(
                Exec($"show {propertyName}").First(),
                "enabled",
                StringComparison.OrdinalIgnoreCase
            );
        }

        /// <summary>
        /// The query is lazy; Execute's ToList runs the command once. Lines such as "DSL 1/2" or
        /// "DSL 3" pass the filter, and the captured name is parsed as a DSL port for the current
        /// OS version.
        /// </summary>
        private IEnumerable<Common.SingleTaldeVikPortName> FindDslPorts()
        {
            return Exec("do show ports")
                .Where(line => s_rxDslPortName.IsMatch(line))
                .Select(line => Common.PortNameParser.ParseSingleTaldeVikPort(
                    s_rxDslPortName.Match(line).Groups["portName"].Value,
                    Common.PortType.Dsl,
                    OsVersion
                ));
        }

        /// <summary>
        /// The values are OR-combined in GetDeviceCapabilities, and callers test only the Turbo and
        /// Paf bits with HasFlag.
        /// </summary>
        [Flags]
        private enum Capabilities
        {
            None = 1,
            Turbo = 2,
            Paf = 4
        }

        private Capabilities GetDeviceCapabilities()
        {
            // The same system output feeds both checks, so the command runs once.
            var systemOutput = Exec("do show system");
            return GetTurboCapabilities(systemOutput) | GetPafCapabilities(systemOutput);
        }

        private Capabilities GetTurboCapabilities(IList<string> systemOutput)
        {
            // Devices below 4.13.0 report no turbo capability regardless of model.
            if (!OsVersion.Fullfills(Common.Version.Parse("4.13.0")))
            {
                return Capabilities.None;
            }
            if (IsDdw225(systemOutput))
            {
                var articleNumber = GetArticleNumber(systemOutput);
                // A DDW-225 whose article number starts with this prefix gets no turbo. A missing
                // article number gives null, the ?? turns it into false, and the device keeps
                // Turbo.
                if (articleNumber?.StartsWith("3642-0230") ?? false)
                {
                    return Capabilities.None;
                }
            }
            return Capabilities.Turbo;
        }

        private bool IsDdw225(IEnumerable<string> systemOutput)
        {
            return systemOutput
                .Select(line => s_rxModel.Match(line))
                .Where(m => m.Success)
                .Any(m => string.Equals(m.Groups["model"].Value, "DDW-225", StringComparison.OrdinalIgnoreCase));
        }

        private static readonly string[] s_pafCapableModelPrefixes = new[] { "DDW-142", "DDW-242" };

        /// <summary>
        /// PAF needs at least 4.13.0 and a model that starts with one of s_pafCapableModelPrefixes,
        /// so "DDW-142X" qualifies by prefix.
        /// </summary>
        private Capabilities GetPafCapabilities(IEnumerable<string> systemOutput)
        {
            if (!OsVersion.Fullfills(Common.Version.Parse("4.13.0")))
            {
                return Capabilities.None;
            }
            if (!systemOutput
                .Select(line => s_rxModel.Match(line))
                .Where(m => m.Success)
                .Any(m => s_pafCapableModelPrefixes.Any(prefix => m.Groups["model"].Value.StartsWith(
                    prefix,
                    StringComparison.OrdinalIgnoreCase
                ))))
            {
                return Capabilities.None;
            }
            return Capabilities.Paf;
        }

        private string GetArticleNumber(IList<string> systemOutput)
        {
            // Returns null when no line matches; SingleOrDefault throws if more than one line
            // carries an article number.
            return systemOutput
                .Select(line => s_rxArticleNumber.Match(line))
                .Where(m => m.Success)
                .Select(m => m.Groups["articleNumber"].Value)
                .SingleOrDefault();
        }

        /// <summary>
        /// The ^ binds only to the first alternative, so the two AUTO alternatives may match
        /// anywhere in the line. "AUTO-5696K" is caught by the auto alternative before the shorter
        /// turboAuto one is tried.
        /// </summary>
        private static readonly Regex s_rxLinkRate = new Regex(
            "^\\s*((?<manualBitrate>[0-9]+)k)|(?<auto>AUTO\\-5696K)|(?<turboAuto>AUTO)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        /// <summary>
        /// Captures the leading word of a line, e.g. "high-speed".
        /// </summary>
        private static readonly Regex s_rxNoiseMargin = new Regex(
            "^\\s*(?<mode>[a-z\\-]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        /// <summary>
        /// The alternation restricts the limit to low, medium, high or disabled, in any case.
        /// </summary>
        private static readonly Regex s_rxGhsThreshold = new Regex(
            "^G\\.HS\\s+Threshold\\:\\s+(?<limit>(low|medium|high|disabled))",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        /// <summary>
        /// Accepts "DSL" with a slot/number pair or a lone number, e.g. "DSL 1/1" or "DSL 2".
        /// </summary>
        private static readonly Regex s_rxDslPortName = new Regex(
            "^\\s*(?<portName>DSL\\s+[0-9]+(\\/[0-9]+)?)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        private static readonly Regex s_rxArticleNumber = new Regex(
            "Article number\\s*\\:\\s*(?<articleNumber>[0-9\\-]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        /// <summary>
        /// Captures the first non-whitespace token after "Model:", allowing spaces around the
        /// colon.
        /// </summary>
        private static readonly Regex s_rxModel = new Regex(
            "Model\\s*\\:\\s*(?<model>[^\\s]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );
    }
}
