/*
 * Upgrades a device's firmware by running a CLI command on a worker thread, and turns error lines
 * in the command's text output into an exception.
 */
using System;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Cli;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.TaldeVik
{
	/// <summary>
	/// Service for TaldeVik 5.x devices that upgrades firmware by running a CLI command that fetches
	/// the image from a URL.
	/// </summary>
	public class TaldeVik5XFirmwareService : ITaldeVik5XFirmwareService
	{
		private readonly IInterpreterService m_interpreterService;

		public TaldeVik5XFirmwareService(IInterpreterService interpreterService)
		{
			if(interpreterService == null)
			{
				throw new ArgumentNullException("interpreterService");
			}

			m_interpreterService = interpreterService;
		}

		public Task Upgrade(IDeviceReference deviceReference, Uri firmwareLocation, bool primary, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
				{
					var result = m_interpreterService.Execute<string>(deviceReference, cancellationToken,
						() => new UpgradeFirmwareViaUrl(firmwareLocation, primary));

					// Output is split on newline and each line trimmed, which also strips a
					// trailing carriage return; a line '  ERROR: bad image' gives the message
					// 'ERROR: bad image'. If ERROR: appears only mid-line, the exception is still
					// thrown but with an empty message.
					if (result.Contains("ERROR:"))
					{
						throw new ApplicationException(String.Join("\r\n",
							result.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("ERROR:"))));
					}
				}, cancellationToken);
		}
	}
}
