/*
 * Holds one RADIUS server's id, address and port.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Radius
{
    public class Server
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
    }
}
