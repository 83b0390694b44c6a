/*
 * Applies a CPU bandwidth limit in the system configuration context and then saves the running
 * configuration to startup. The command sent depends on the mode: automatic, a manual value, or
 * removal of the limit. Whatever happens, the finally block aborts contexts until the session is
 * back at root.
 */
using System;
using DorroZa.Cli.Commands.Exceptions;
using Dto = DorroZa.Cli.TaldeVik.Commands.Dto.CPU;
namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetCpuLimitConfiguration : Command
    {
        public SetCpuLimitConfiguration(Dto.CPU.CpuLimitConfiguration cpuLimitConfiguration)
        {
            if (cpuLimitConfiguration == null)
            {
                throw new ArgumentNullException("cpuLimitConfiguration");
            }

            ConfigurationValues = cpuLimitConfiguration;
        }

        public Dto.CPU.CpuLimitConfiguration ConfigurationValues { get; }

        public override void Execute()
        {
            this.GoToContext("/config/system");
            try
            {
                ContextMustBe("/config/system");

                string cmd;
                // Any mode other than Auto or Manual falls to the default case and removes the
                // limit. In Manual mode, a CpuSpeedLimit of 50 sends "cpu-bandwidth-limit 50".
                switch (ConfigurationValues.CpuLimitMode)
                {
                    case Dto.CPU.CpuLimitMode.Auto:
                        {
                            cmd = "cpu-bandwidth-limit auto";
                            break;
                        }

                    case Dto.CPU.CpuLimitMode.Manual:
                        {
                            cmd = string.Format("cpu-bandwidth-limit {0}", ConfigurationValues.CpuSpeedLimit);
                            break;
                        }

                    default:
                        {
                            cmd = "no cpu-bandwidth-limit";
                            break;
                        }
                }

                Exec(cmd);
                // The two "end" commands leave /config/system for root, and root is checked before
                // the save command runs.
                ExecNoOutput("end");
                ExecNoOutput("end");
                ContextMustBe("/");

                Exec(new CopyRunningToStart());
            }
            finally
            {
                // Contexts are aborted one level at a time until root is reached, including after
                // a failure partway through.
                while (Session.CurrentContext.Path != "/")
                {
                    this.AbortContext(false);
                }
            }
        }
    }
}
