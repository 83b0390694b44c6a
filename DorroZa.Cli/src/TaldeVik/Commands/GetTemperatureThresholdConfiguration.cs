/*
 * Reads the temperature alarm thresholds from the device, starting at the root context. Execute
 * runs "show" in /config/alarm and takes the trigger number from each line shaped like "7
 * temperature". GetThreshold then runs "show trigger 7" for each number and fills a Threshold from
 * its status, its condition and its rising and falling lines. Disabled triggers yield null and are
 * removed, and the finally block pops contexts back to the root.
 */
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class GetTemperatureThresholdConfiguration : Command<TemperatureThresholdConfiguration>
    {
        private static readonly Regex s_temperatureTriggers = new Regex(@"(?<trigger>\d+)\s+temperature", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_triggerStatus = new Regex(@"status\s*\:\s*(?<status>\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_triggerCondition = new Regex(@"Condition\s*\:\s*(?<condition>\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches text such as "Threshold: rising 70, falling 60", capturing 70 as rising and 60
        /// as falling.
        /// </summary>
        private static readonly Regex s_triggerThresholds = new Regex(@"Threshold\s*\:\s*rising\s+(?<rising>\d+),\s+falling\s+(?<falling>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public override TemperatureThresholdConfiguration Execute()
        {
            ContextMustBe("/");
            try
            {
                GoToContext("/config/alarm");

                // The query is lazy: each "show trigger" runs only when triggers is enumerated, so
                // it still sees /config/alarm only if that happens before the finally block
                // unwinds.
                var triggers = Exec(String.Format("show"))
                    .Where(l => s_temperatureTriggers.IsMatch(l))
                    .Select(l =>Int32.Parse(s_temperatureTriggers.Match(l).Groups["trigger"].Value))
                    .Select(GetThreshold)
                    .Where(th => th!=null);

                return
                    new TemperatureThresholdConfiguration(triggers);

            }
            finally {
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);
            }
        }

        private TemperatureThresholdConfiguration.Threshold GetThreshold(int triggerId)
        {
            CheckCancellation();
            var output = Exec($"show trigger {triggerId}");
            TemperatureThresholdConfiguration.Threshold threshold = new TemperatureThresholdConfiguration.Threshold();
            foreach (var line in output)
            {
                var m = s_triggerStatus.Match(line);

                // A disabled status on any line returns at once, discarding values already parsed;
                // the Where in Execute drops the null.
                if (m.Success && m.Groups["status"].Value.ToLower() == "disabled")
                    return null; // if this threshold is disabled, we don't care about it!

                m = s_triggerCondition.Match(line);
                if (m.Success)
                {
                    // Any condition word other than high, in any letter case, sets false.
                    threshold.IsHighCondition = m.Groups["condition"].Value.ToLower() == "high";
                }

                m = s_triggerThresholds.Match(line);
                if (m.Success)
                {
                    // If no line matches, both values keep the Threshold defaults; later matching
                    // lines overwrite earlier ones.
                    threshold.Falling = Int32.Parse(m.Groups["falling"].Value);
                    threshold.Rising = Int32.Parse(m.Groups["rising"].Value);
                }
            }
            return threshold;
        }
    }
}
