/*
 * Describes one device in a project template: address, OS version, raw configuration bytes,
 * description and position are all required and fixed at construction. The owning template is
 * assigned afterwards, and the device's connections are looked up from that template's graph on
 * demand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Models.ProjectTemplates
{
    public class Device : IDevice
    {
        public Device(IPAddress ipAddress, DorroZa.Common.Version osVersion, byte[] configurationFileContents, IDeviceDescription description, IPoint position)
        {
            if (ipAddress == null)
                throw new ArgumentNullException("ipAddress");

            if (osVersion == null)
                throw new ArgumentNullException("osVersion");

            if (configurationFileContents == null)
                throw new ArgumentNullException("configurationFileContents");

            if (description == null)
                throw new ArgumentNullException("description");

            if (position == null)
                throw new ArgumentNullException("position");

            OsVersion = osVersion;
            Description = description;
            Position = position;
            ConfigurationFileContents = configurationFileContents;

            IPAddress = ipAddress;
        }

        public IPAddress IPAddress { get; private set; }
        public DorroZa.Common.Version OsVersion { get; private set; }
        public byte[] ConfigurationFileContents { get; private set; }
        public IDeviceDescription Description { get; private set; }
        public IPoint Position { get; private set; }

        public IEnumerable<IConnection> Connections
        {
            // Scans every edge of the owning graph on each read and matches either end by
            // reference; with ProjectTemplate still null this throws NullReferenceException.
            get { return ProjectTemplate.Graph.Edges.Where(e => e.Source == this || e.Target == this); }
        }

        /// <summary>
        /// Assigned by the ProjectTemplate constructor when the device is added to its graph.
        /// </summary>
        public IProjectTemplate ProjectTemplate { get; set; }
    }
}
