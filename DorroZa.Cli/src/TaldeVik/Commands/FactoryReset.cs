using DorroZa.Cli.Commands.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Executes factory reset on a TaldeVik device</summary>
	public class FactoryReset : Command
	{
		#region Public overrides
		/// <summary>Executes the command on a TaldeVik device.</summary>
		/// <remarks>Makes sure the device is factory reset.</remarks>
		public override void Execute()
		{
			ContextMustBe("/");
			var output = new List<string>();
			try
			{
				// Sent raw instead of through Exec because the device asks for confirmation and
				// the dialogue is read line by line.
				Session.SendCommand("factory-reset");
				// One 30 second budget covers both the prompt and the completion message; expiry
				// surfaces as a command timeout.
				using (var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
				{ 
					var wasFactoryResetLineFound = false;
					while (!wasFactoryResetLineFound)
					{
						var line = Session.ReadLine(timeoutTokenSource.Token);
						// A null line means the connection closed before the expected text
						// arrived.
						if (line == null)
							throw new CommandEofException(output);
						if (line.Text != null)
						{
							//-- cut out everything in output from Session.ReadLine() method up to the point "factory-reset" appeared (including headings & welcome etc.)
							if (line.Text != null)
								if (output.Count > 0 || line.Text != "factory-reset")
									output.Add(line.Text);
							if (string.Equals(line.Text, "Factory Reset -- Restore factory default settings.", StringComparison.OrdinalIgnoreCase))
								wasFactoryResetLineFound = true;
						}
					}
					// Confirms the prompt once its heading line has been seen.
					Session.SendCommand("y");
					var wasFactoryResetCompleteLineFound = false;
					while (!wasFactoryResetCompleteLineFound)
					{
						var line = Session.ReadLine(timeoutTokenSource.Token);
						if (line == null)
							throw new CommandEofException(output);
						if (line.Text != null)
						{
							//-- cut out everything in output from Session.ReadLine() method up to the point "factory-reset" appeared (including headings & welcome etc.)
							if (line.Text != null)
								if (output.Count > 0 || line.Text != "factory-reset")
									output.Add(line.Text);
							if (string.Equals(line.Text, "Erasing all certificate and config files.", StringComparison.OrdinalIgnoreCase))
								wasFactoryResetCompleteLineFound = true;
						}
					}
				}
			}
			catch (TaskCanceledException)
			{
				throw new CommandTimeoutException(output);
			}
		}
		
		
		#endregion
	}
}
