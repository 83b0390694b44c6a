/*
 * Writes SHDSL port settings from a DeviceConfiguration, one port context at a time under /config,
 * then saves the running configuration to startup. A CoPortConfiguration is set up as a CO port;
 * any other configuration goes down the CPE path. CO ports also get a link rate and, unless that
 * rate is manual, a noise margin. Both kinds then share the PAF, EMF, ghs-threshold, low-jitter
 * and enable settings. PAF is written only on the first port by slot and number of a PAF-capable
 * device. On an exception the session is unwound to "/" and the exception is rethrown.
 */
using System;
using System.Linq;
using DorroZa.Common;
using DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetShdslConfiguration : Command
    {
        public DeviceConfiguration DeviceConfiguration { get; }

        public SetShdslConfiguration(DeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
                throw new ArgumentNullException("deviceConfiguration");

            DeviceConfiguration = deviceConfiguration;
        }

        public override void Execute()
        {
            ContextMustBe("/");
            GoToContext("/config");

            try
            {
                // Every port pair is applied in enumeration order, and each one must leave the
                // session back at /config.
                foreach (var kvp in DeviceConfiguration.PortConfigurations)
                {
                    SetPortConfiguration(kvp.Key, kvp.Value);
                    ContextMustBe("/config");
                }

                // Leaving /config gets two minutes, the same allowance as each port context exit.
                EndContext(TimeSpan.FromMinutes(2));
                ContextMustBe("/");

                Exec(new CopyRunningToStart());
            }
            catch
            {
                // Only failures unwind here; the successful path has already returned to "/", and
                // the bare throw rethrows the original exception.
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);
                throw;
            }
        }

        void GoToPortContext(SingleTaldeVikPortName portName)
        {
            Exec("port " + portName.QualifiedName);
        }

        void SetPortConfiguration(SingleTaldeVikPortName portName, PortConfiguration portConfiguration)
        {
            GoToPortContext(portName);

            if (portConfiguration is CoPortConfiguration)
                SetCoPortConfiguration((CoPortConfiguration)portConfiguration);
            else
                SetCpePortConfiguration((portConfiguration as CpePortConfiguration));

            // Returns to /config explicitly, so the next port command is issued from the same
            // context.
            EndContext("/config", TimeSpan.FromMinutes(2));
        }

        void SetCoPortConfiguration(CoPortConfiguration coPortConfiguration)
        {
            // The port mode is set first, then the rate and noise margin, then the shared
            // settings.
            ExecNoOutput("co");

            SetLinkRate(coPortConfiguration.LinkRate);

            // A ManualLinkRate fixes the speed, so the noise margin is sent only for the auto
            // rates.
            if (!(coPortConfiguration.LinkRate is ManualLinkRate))
                SetNoiseMargin(coPortConfiguration.NoiseMargin);

            SetCommonPortConfiguration(coPortConfiguration);
        }

        void SetNoiseMargin(NoiseMargin noiseMargin)
        {
            // Any value other than Reliable or HighSpeed maps to "noise-margin normal".
            switch (noiseMargin)
            {
                case NoiseMargin.Reliable:
                    ExecNoOutput("noise-margin reliable");
                    break;

                case NoiseMargin.HighSpeed:
                    ExecNoOutput("noise-margin high-speed");
                    break;

                default:
                    ExecNoOutput("noise-margin normal");
                    break;
            }
        }

        void SetLinkRate(LinkRate linkRate)
        {
            // TurboAutoLinkRate is tested before AutoLinkRate. Anything else must be a
            // ManualLinkRate for the cast to succeed; for example, KiloBitsPerSecond 2048 sends
            // "speed 2048k".
            if (linkRate is TurboAutoLinkRate)
                ExecNoOutput("speed auto");
            else if (linkRate is AutoLinkRate)
                ExecNoOutput("speed auto-5696k");
            else
                ExecNoOutput("speed " + ((ManualLinkRate)linkRate).KiloBitsPerSecond + "k");
        }

        void SetCpePortConfiguration(CpePortConfiguration cpePortConfiguration)
        {
            ExecNoOutput("no co");
            SetCommonPortConfiguration(cpePortConfiguration);
        }

        void SetCommonPortConfiguration(PortConfiguration portConfiguration)
        {
            if (ShouldSetPaf(portConfiguration))
                SetPaf();
            SetEmf(portConfiguration.Emf);
            SetGhsThreshold(portConfiguration.GhsThreshold);
            SetLowJitter(portConfiguration.LowJitter);
            // Enable is the last of the shared settings sent to the port.
            SetEnable(portConfiguration.IsEnabled);
        }

        void SetEnable(bool isEnabled)
        {
            ExecNoOutput(isEnabled ? "enable" : "no enable");
        }

        /// <summary>
        /// Returns true only for the port whose key sorts first by Slot, then Number, compared by
        /// reference to that port's configuration object. For example, with ports 1/2, 1/1 and 2/1,
        /// only 1/1 sends the paf line. On a device that is not PAF-capable, every port returns
        /// false.
        /// </summary>
        bool ShouldSetPaf(PortConfiguration portConfiguration)
        {
            if (!(DeviceConfiguration is PafCapableDeviceConfiguration))
                return false;

            bool isFirstMatchingPort =
                ReferenceEquals(
                    portConfiguration,
                    DeviceConfiguration.PortConfigurations.OrderBy(kvp => kvp.Key.Slot).ThenBy(kvp => kvp.Key.Number).First().Value);

            return isFirstMatchingPort;
        }

        void SetPaf()
        {
            // The PAF value comes from the device-level configuration, not from the port.
            bool paf = ((PafCapableDeviceConfiguration)DeviceConfiguration).Paf;
            ExecNoOutput(paf ? "paf" : "no paf");
        }

        void SetEmf(bool emf)
        {
            ExecNoOutput(emf ? "emf" : "no emf");
        }

        void SetGhsThreshold(GhsThreshold ghsThreshold)
        {
            switch (ghsThreshold)
            {
                case GhsThreshold.Low:
                    ExecNoOutput("ghs-threshold low");
                    break;

                case GhsThreshold.Medium:
                    ExecNoOutput("ghs-threshold medium");
                    break;

                case GhsThreshold.High:
                    ExecNoOutput("ghs-threshold high");
                    break;

                // Any other value removes the threshold with "no ghs-threshold".
                default:
                    ExecNoOutput("no ghs-threshold");
                    break;
            }
        }

        void SetLowJitter(bool lowJitter)
        {
            ExecNoOutput(lowJitter ? "low-jitter" : "no low-jitter");
        }
    }
}
