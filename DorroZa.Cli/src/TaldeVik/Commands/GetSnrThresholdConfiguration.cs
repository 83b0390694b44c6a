/*
 * Reads the SNR-margin alarm thresholds from the device's alarm configuration, starting from the
 * root context. Execute lists the triggers in /config/alarm and keeps the lines that read like "12
 * snr-margin". GetThreshold then runs "show trigger 12" for each one and parses its status, its
 * condition and the rising and falling values. Disabled triggers come back as null and are
 * dropped, and the finally block returns the session to the root.
 */
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class GetSnrThresholdConfiguration : Command<SnrThresholdConfiguration>
    {
        private static readonly Regex s_snrTriggers = new Regex(@"(?<trigger>\d+)\s+snr-margin", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_triggerStatus = new Regex(@"status\s*\:\s*(?<status>\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_triggerCondition = new Regex(@"Condition\s*\:\s*(?<condition>\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches text such as "Threshold: rising 30, falling 25", capturing 30 as rising and 25
        /// as falling.
        /// </summary>
        private static readonly Regex s_triggerThresholds = new Regex(@"Threshold\s*\:\s*rising\s+(?<rising>\d+),\s+falling\s+(?<falling>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);


        public override SnrThresholdConfiguration Execute()
        {
            ContextMustBe("/");
            try
            {
                GoToContext("/config/alarm");

                // The query is deferred, so the per-trigger calls run only when triggers is
                // enumerated; they see /config/alarm only if that happens before the finally block
                // unwinds.
                var triggers = Exec(String.Format("show"))
                    .Where(l => s_snrTriggers.IsMatch(l))
                    .Select(l => Int32.Parse(s_snrTriggers.Match(l).Groups["trigger"].Value))
                    .Select(GetThreshold)
                    .Where(th => th != null);

                return
                    new SnrThresholdConfiguration(triggers);

            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);
            }
        }

        private SnrThresholdConfiguration.Threshold GetThreshold(int triggerId)
        {
            CheckCancellation();
            var output = Exec($"show trigger {triggerId}");
            SnrThresholdConfiguration.Threshold threshold = new SnrThresholdConfiguration.Threshold();
            foreach (var line in output)
            {
                var m = s_triggerStatus.Match(line);

                // A disabled status on any line wins, even after other values were parsed, and
                // Execute filters the null out.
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
                    // If no line matches, both values keep the Threshold defaults; a later match
                    // overwrites an earlier one.
                    threshold.Falling = Int32.Parse(m.Groups["falling"].Value);
                    threshold.Rising = Int32.Parse(m.Groups["rising"].Value);
                }
            }
            return threshold;
        }
    }
}
