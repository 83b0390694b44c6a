/*
 * Holds the username of one local user account.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.LocalUser
{
    public class User
    {
        public string Username { get; set; }
    }
}
