/*
 * An abstract base that adds address, port and password to an entry.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{
	public abstract class Server : RadiusSettingsEntry
	{
		public string Address { get; set; }
		public int Port { get; set; }
		public string Password { get; set; }
	}
}
