/*
 * Holds TACACS server groups and servers; each Has… property is false for both a null and an empty
 * array.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Tacacs
{
    public class Settings
    {
        public bool HasServerGroups
        {
            get { return ServerGroups?.Length > 0; }
        }
        public ServerGroup[] ServerGroups { get; set; }

        public bool HasServers
        {
            get { return Servers?.Length > 0; }
        }
        public Server[] Servers { get; set; }
    }
}
