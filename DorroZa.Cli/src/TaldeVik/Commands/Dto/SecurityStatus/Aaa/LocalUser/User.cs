/*
 * A local user record that carries only a username.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LocalUser
{
    public class User
    {
        public string Username { get; set; }
    }
}
