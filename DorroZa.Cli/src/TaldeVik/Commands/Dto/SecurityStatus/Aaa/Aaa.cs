/*
 * Gathers a device's AAA configuration: the login method, local user databases, RADIUS and TACACS
 * settings, MAC filter lists and IEEE 802.1X settings. Each part is a separate record reached
 * through its sibling namespace.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa
{
    public class LoginMethod
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }

    public class Settings
    {
        public LoginMethod LoginMethod { get; set; }
        public LocalUser.Database[] LocalUserDatabases { get; set; }
        public Radius.Settings RadiusSettings { get; set; }
        public Tacacs.Settings TacacsSettings { get; set; }
        public MacFilter.List[] MacFilterLists { get; set; }
        public Ieee8021x.Settings Ieee8021xSettings { get; set; }
    }
}
