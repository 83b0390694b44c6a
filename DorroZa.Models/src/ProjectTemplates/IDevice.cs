/*
 * A device stored in a project template, with its address, OS version, raw configuration file
 * bytes, description, position and connections. It also has a settable link back to its template.
 */
using System;
using System.Collections.Generic;
using Common = DorroZa.Common;

namespace DorroZa.Models.ProjectTemplates
{
    public interface IDevice
    {
        System.Net.IPAddress IPAddress { get; }
        Common.Version OsVersion { get; }
        byte[] ConfigurationFileContents { get; }

        IDeviceDescription Description { get; }
        IPoint Position { get; }

        IEnumerable<IConnection> Connections { get; }

        IProjectTemplate ProjectTemplate { get; set; }
    }
}
