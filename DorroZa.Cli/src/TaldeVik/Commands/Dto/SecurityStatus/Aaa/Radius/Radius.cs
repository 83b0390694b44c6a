/*
 * RADIUS server settings: servers listed on their own and servers grouped under numbered groups,
 * with each server given as an address string and an int port.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius
{
    public class Server
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
    }

    public class ServerGroup
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public Server[] Servers { get; set; }
    }

    public class Settings
    {
        public ServerGroup[] ServerGroups { get; set; }

        public Server[] Servers { get; set; }
    }
}
