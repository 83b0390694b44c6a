/*
 * Sends an upgrade command for the primary or secondary slot with the given URL. It then reads
 * device output line by line until a line mentions an error or a system reboot, and returns all
 * collected lines joined by CRLF.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.Client;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class UpgradeFirmwareViaUrl : Command<string>
	{
		private readonly Uri m_uri;
		private readonly bool m_primary;

		public UpgradeFirmwareViaUrl(Uri uri, bool primary)
		{
			if (uri == null)
			{
				throw new ArgumentNullException(nameof(uri));
			}

			m_uri = uri;
			m_primary = primary;
		}

		public override string Execute()
		{
			var primaryOrSecondary = m_primary ? "pri" : "sec";
			var command = $"upgrade {primaryOrSecondary} {m_uri}";

			Session.SendCommand(command);

			var response = new List<string>();
			var loop = true;
			while (loop)
			{
				//read all output of the upgrade process in a blocking way
				try
				{
					var t = Task.Run(() => Session.ReadLine(CancellationToken.None));

					// Blocks on the task, so a read failure arrives wrapped in an
					// AggregateException that the catch below unpacks.
					var line = t.Result;
					response.Add(line.Text);
					if (line.Text.ToLower().Contains("error"))
					{
						loop = false;
					}

					if (line.Text.ToLower().Contains("rebooting system"))
					{
						loop = false;
					}
				}
				catch (System.Exception e)
				{
					if (e.UnpackSingleAggregatedOrSelf() != e)
					{
						e.UnpackSingleAggregatedOrSelf().Rethrow();
					}

					throw;
				}
			}

			return string.Join("\r\n", response);
		}
	}
}
