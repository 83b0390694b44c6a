/*
 * Holds a TACACS server group and its member servers; ServersAsString lists member ids separated
 * by commas, so ids 2 and 5 give "2, 5", and a null array gives an empty string.
 */
using System.Linq;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Tacacs
{
    public class ServerGroup
    {
        public int Id { get; set; }
        public string Description { get; set; }

        public Server[] Servers { get; set; }
        public string ServersAsString
        {
            get
            {
                if (Servers != null)
                {
                    return string.Join(", ",
                        Servers.Select(s => $"{s.Id}"));
                }
                return "";
            }
        }
    }
}
