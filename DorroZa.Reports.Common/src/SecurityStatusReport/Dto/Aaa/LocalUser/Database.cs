/*
 * Holds one local user database, identified by id, with its users.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.LocalUser
{
    public class Database
    {
        public int Id { get; set; }
        public User[] Users { get; set; }
    }
}
