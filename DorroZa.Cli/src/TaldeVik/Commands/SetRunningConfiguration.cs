/*
 * Loads configuration text into the device's running configuration by starting a console copy,
 * sending the text unchanged in a single send, then closing the input.
 */
using System;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class SetRunningConfiguration : Command
	{
		public SetRunningConfiguration(string configFileContents)
		{
			// Only null is rejected here; an empty string is still accepted and sent.
			if (configFileContents == null)
			{
				throw new ArgumentNullException(nameof(configFileContents));
			}

			ConfigFileContents = configFileContents;
		}

		public string ConfigFileContents { get; }

		public override void Execute()
		{
			// Character 4 (end of transmission) ends the console input started by "copy console
			// running-config".
			const char c_endOfTransmission = (char)4;
			Session.SendCommand("copy console running-config");
			Session.SendCommand(ConfigFileContents);
			Session.SendCommand(@"" + c_endOfTransmission);
		}
	}
}
