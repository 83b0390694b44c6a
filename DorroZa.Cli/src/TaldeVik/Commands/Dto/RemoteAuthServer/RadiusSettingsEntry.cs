/*
 * Shared base entry carrying a numeric id, a description and an authentication flag.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{
    public class RadiusSettingsEntry
    {
        public uint Id { get; set; }
        public string Description { get; set; }
        public bool UseForAuthentication { get; set; }
    }
}
