/*
 * Applies or removes the device's FRNT configuration, starting from root. A null configuration or
 * Disabled mode removes the settings through the /config context. Otherwise RSTP is first switched
 * off on coupling uplink ports where it is enabled, then the frnt context is entered and the
 * settings are applied. Both paths end with "leave", which is run expecting end of stream. On
 * failure, contexts are aborted back to root and the exception is rethrown.
 */
using System;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using Internal = DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetFrntConfiguration : Command
    {
        public FrntConfiguration FrntConfiguration { get; }
        public SetFrntConfiguration(FrntConfiguration frntConfiguration)
        {
            FrntConfiguration = frntConfiguration;
        }

        public override void Execute()
        {
            this.ContextMustBe("/");

            try
            {
                if (this.FrntConfiguration == null)
                {
                    DeleteFrntSettings();
                    ExecExpectEof("leave");
                }
                else
                {
                    SetFrntSettings();
                    ExecExpectEof("leave");
                }
            }
            catch
            {
                // Unwinding happens only on failure, because a successful run ends the stream with
                // "leave" and does not return to root.
                while (Session.CurrentContext.Path != "/")
                {
                    this.AbortContext(false);
                }
                throw;
            }
        }

        private void SetFrntSettings()
        {
            if (FrntConfiguration.Mode == Common.FrntMode.Disabled)
            {
                DeleteFrntSettings();
                return;
            }

            // RSTP is handled first, while the session is still at root, because
            // TurnOffRstpOnCouplingPorts requires the root context.
            if (FrntConfiguration.Coupling != null)
            {
                TurnOffRstpOnCouplingPorts();
            }

            Exec("config frnt", null, "/config/frnt-1");
            ContextMustBe("/config/frnt-1");

            Exec(new Internal.Frnt.SetFrnt(FrntConfiguration));
        }

        private void DeleteFrntSettings()
        {
            GoToContext("/config");
            ContextMustBe("/config");

            Exec(new Internal.Frnt.DisableFrnt());
        }

        private void TurnOffRstpOnCouplingPorts()
        {
            ContextMustBe("/");

            var rstpConfigs = Exec(new GetStpConfiguration());
            // A null result means the device has no STP configuration, so there is nothing to turn
            // off.
            if (rstpConfigs == null)
            {
                return; // No configuration on device.
            }

            // Only ports with STP enabled that match a coupling uplink by port name are picked.
            // For example, with uplinks 1/1 and 1/2 and STP enabled only on 1/2, just 1/2 is
            // picked.
            var rstpCouplingPorts = rstpConfigs.Ports
                .Where(p => p.Enabled && FrntConfiguration.Coupling.Uplinks.Any(u => Equals(u.PortName, p.PortName)))
                .Select(p => p.PortName)
                .ToList();

            // The spanning-tree context is entered and left only when at least one port needs
            // changing.
            if (rstpCouplingPorts.Any())
            {
                GoToContext("/config/spanning-tree");

                foreach (var portNames in rstpCouplingPorts)
                {
                    TurnOffRstpOnPort(portNames);
                }

                Exec(new Internal.LeaveContext(false));
            }
        }

        private void TurnOffRstpOnPort(Common.SingleTaldeVikPortName portName)
        {
            // The command token uses the lower-cased qualified name, while the expected context
            // path comes from StpUtils, so the two forms can differ.
            var nextContextToken = $"stp-port {portName.QualifiedName.ToLower()}";
            var nextContext = $"/config/spanning-tree/stp-port-{Internal.Stp.StpUtils.PortToContextString(portName)}";

            GoToContext(nextContextToken, nextContext, false);
            ContextMustBe(nextContext);

            ExecNoOutput("no enable");

            // Returning to the spanning-tree context before the next port keeps each port change
            // starting from the same place.
            EndContext("/config/spanning-tree"); // Leave "stp-port" context.
        }
    }
}
