/*
 * Runs one user-defined command against a device node, either by launching a program with
 * arguments or by opening a web page. The command text and parameters come from the attributes of
 * one XML element, and the parameter mapper expands them for the target on each Apply call.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public class UserDefinedNetworkNodeCommand : IUserDefinedNetworkNodeCommand
    {
        private readonly string m_command;
        private readonly string m_parameters;
        private readonly IProcessStarter m_processStarter;
        private readonly IDeviceNodeParameterMapper m_mapper;
        private readonly IAppSettings m_appSettings;
        private readonly ISystemWebBrowser m_systemWebBrowser;
        private readonly IApplicationEnvironment m_applicationEnvironment;

        public UserDefinedNetworkNodeCommand(IProcessStarter processStarter, IDeviceNodeParameterMapper mapper,
            XElement element, IAppSettings appSettings, IApplicationEnvironment applicationEnvironment, ISystemWebBrowser systemWebBrowser)
        {
            if (processStarter == null)
                throw new ArgumentNullException(nameof(processStarter));
            if (mapper == null)
                throw new ArgumentNullException(nameof(mapper));
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));
            if (applicationEnvironment == null)
                throw new ArgumentNullException(nameof(applicationEnvironment));
            if (systemWebBrowser == null)
                throw new ArgumentNullException(nameof(systemWebBrowser));
            m_processStarter = processStarter;
            m_mapper = mapper;
            m_appSettings = appSettings;
            m_systemWebBrowser = systemWebBrowser;
            m_applicationEnvironment = applicationEnvironment;
            // Missing attributes become empty strings rather than null, so Name and Apply never
            // see null from them.
            Name = element.Attribute("name")?.Value ?? "";
            m_command = element.Attribute("command")?.Value ?? "";
            m_parameters = element.Attribute("parameters")?.Value ?? "";
        }

        public string Name { get; }

        public void Apply(IDeviceNode target)
        {
            bool isWebFormat = false;
            string command;
            string parameters;
            // The %ssh_client token is special only with the PuTTY client type; with any other
            // type it goes through the mapper like ordinary text.
            if (m_command == "%ssh_client" && m_appSettings.SshClientType == SshClientType.Putty)
            {
                // PuTTY is expected beside the application executable: for C:\App\app.exe this
                // gives C:\App\putty.exe, with parameters of the form admin@ followed by the
                // node's IP address.
                command = Path.Combine(Path.GetDirectoryName(m_applicationEnvironment.ApplicationExecutablePath), "putty.exe");
                parameters = $"admin@{target.IPAddress}";
            }
            else
            {
                command = m_mapper.Map(m_command, target);
                parameters = m_mapper.Map(m_parameters, target);
                isWebFormat = Uri.IsWellFormedUriString(command, UriKind.Absolute);
            }

            if (isWebFormat)
            {
                m_systemWebBrowser.Show(new Uri(command));
            }
            else
            { m_processStarter.Start(command, parameters); }
        }
    }
}
