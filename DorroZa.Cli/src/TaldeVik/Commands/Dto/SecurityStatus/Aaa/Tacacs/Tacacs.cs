/*
 * TACACS server settings with the same shape as the RADIUS records, but as separate types, so the
 * two kinds of server cannot be mixed in one array.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs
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
