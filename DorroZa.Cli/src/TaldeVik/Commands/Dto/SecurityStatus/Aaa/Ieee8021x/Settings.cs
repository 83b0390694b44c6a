/*
 * Describes one 802.1X entry by id and description, and references a server-group method and a
 * server method.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Ieee8021x
{
    public class Settings
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public ServerGroup ServerGroupMethod { get; set; }
        public Server ServerMethod { get; set; }
    }
}
