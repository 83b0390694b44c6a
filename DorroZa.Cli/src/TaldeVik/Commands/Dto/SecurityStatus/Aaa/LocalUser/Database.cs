/*
 * A numbered local user database that holds an array of users.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LocalUser
{
    public class Database
    {
        public int Id { get; set; }
        public User[] Users { get; set; }
    }
}
