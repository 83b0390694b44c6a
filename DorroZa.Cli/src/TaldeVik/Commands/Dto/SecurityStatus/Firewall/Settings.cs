/*
 * Carries firewall settings only as a single CLI output string.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Firewall
{
    public class Settings
    {
        public string CliOutput { get; set; }
    }
}
