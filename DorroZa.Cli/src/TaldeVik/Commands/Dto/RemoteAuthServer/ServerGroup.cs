/*
 * An abstract base for server groups that adds nothing to the shared entry fields.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{
	public abstract class ServerGroup : RadiusSettingsEntry
	{	}
}
