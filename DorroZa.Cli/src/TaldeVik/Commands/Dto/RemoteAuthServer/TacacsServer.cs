/*
 * A TACACS kind of Server that adds no members.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{
	public class TacacsServer : Server
	{	}
}
