using System;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto
{
    /// <summary>
    /// The whole security status report: header, body and the topology picture.
    /// </summary>
    public class Report
    {
        public Header Header { get; set; }
        public Body Body { get; set; }
        public System.Drawing.Image TopologyImage { get; set; }
    }

    public class Header
    {
        public string ProjectName { get; set; }

        /// <summary>
        /// Time the report was generated, shown in the header.
        /// </summary>
        public DateTime Generated { get; set; }
    }

    /// <summary>
    /// Devices that answered the security status query, devices described from the network model
    /// only, and the connections between them.
    /// </summary>
    public class Body
    {
        public Device[] Devices { get; set; }
        public Device[] UnsupportedDevices { get; set; }
        public Connection[] Connections { get; set; }
    }
}
