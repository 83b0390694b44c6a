using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto.CPU;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class GetCpuLimitConfiguration : Command<CpuLimitConfiguration>
	{
		private static readonly Regex s_rxSpeed = new Regex(@"(?<speed>[0-9]+) (?<unit>[a-z]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		private static readonly Regex s_rxMode = new Regex(@"(?<mode>^[a-z]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Without output the default configuration is returned.
		/// </summary>
		public override CpuLimitConfiguration Execute()
		{
			GoToContext("/config/system");
			var configuration = new CpuLimitConfiguration();
			try
			{
				var output = Exec("show cpu-bandwidth-limit", "/config/system", "/config/system");

				if (output.Any())
				{
					configuration = new CpuLimitConfiguration();
					var line = output.First();
					// A leading word such as "auto" or "off" means mode only; any other word maps
					// to Disabled. A line starting with a digit means a manual limit, for example "100
					// kbps".
					var modematch = s_rxMode.Match(line);
					if (modematch.Success)
					{
						configuration.CpuLimitMode = modematch.Groups["mode"].Value.ToLower() == "auto" ? CpuLimitMode.Auto : CpuLimitMode.Disabled;
					}
					else
					{
						configuration.CpuLimitMode = CpuLimitMode.Manual;

						var m = s_rxSpeed.Match(line);
						configuration.CpuSpeedLimit = ConvertToLimit(m, output);
					}
				}

				// Cancellation is checked after reading, so a cancelled request still leaves
				// through the finally block.
				CheckCancellation();

				return configuration;
			}
			finally
			{
				// We don't know where we are. We want to end up in the root context to
				// avoid problems with the next commands.
				while (Session.CurrentContext.Path != "/")
				{
					// when we're in the root context abort will fail
					AbortContext(ignoreEndContext: false);
				}
			}
		}

		/// <summary>
		/// Throws when no "number unit" pair is found or the unit is not fps, kbps, mbps or kfps; a
		/// number above uint range makes uint.Parse throw OverflowException.
		/// </summary>
		private CpuSpeedLimit ConvertToLimit(Match m, IList<string> output)
		{
			if (!m.Success)
			{
				throw new CommandErrorException("Unable to determine speed limit", output);
			}

			var unit = m.Groups["unit"].Value;
			switch (unit.ToLower())
			{
				case "fps":
					return new CpuSpeedLimit { Speed = uint.Parse(m.Groups["speed"].Value), Unit = CpuSpeedLimitUnit.FramesPerSecond };
				case "kbps":
					return new CpuSpeedLimit { Speed = uint.Parse(m.Groups["speed"].Value), Unit = CpuSpeedLimitUnit.KiloBitsPerSecond };
				case "mbps":
					return new CpuSpeedLimit { Speed = uint.Parse(m.Groups["speed"].Value), Unit = CpuSpeedLimitUnit.MegaBitsPerSecond };
				case "kfps":
					return new CpuSpeedLimit { Speed = uint.Parse(m.Groups["speed"].Value), Unit = CpuSpeedLimitUnit.KiloFramesPerSecond };
				default:
					throw new CommandErrorException($"Unknown unit {m.Groups["unit"].Value}", output);
			}
		}
	}
}
