/*
 * Holds the four text fields describing a template device; each must be non-null, though empty
 * strings pass, and none can change after construction.
 */
using System;

namespace DorroZa.Models.ProjectTemplates
{
    public class DeviceDescription : IDeviceDescription
    {
        public DeviceDescription(string model, string family, string location, string hostname)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (family == null)
                throw new ArgumentNullException("family");

            if (location == null)
                throw new ArgumentNullException("location");

            if (hostname == null)
                throw new ArgumentNullException("hostname");

            Model = model;
            Family = family;
            Location = location;
            Hostname = hostname;
        }

        /// <summary>
        /// Values are exposed exactly as passed, with no trimming or checks beyond the null tests.
        /// </summary>
        public string Model { get; private set; }
        public string Family { get; private set; }
        public string Location { get; private set; }
        public string Hostname { get; private set; }
    }
}
