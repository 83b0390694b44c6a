/*
 * Builds the list of user-defined network node commands from an XML settings document, creating
 * one UserDefinedNetworkNodeCommand per command element and giving each the shared services it
 * needs to run. The constructor loads the document from app settings when one is present, and
 * AddCommands can append more later. Duplicates are not filtered, so loading the same document
 * twice lists each command twice.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.ApplicationServices
{
    public class UserDefinedCommands : IUserDefinedCommands
    {
        private readonly List<UserDefinedNetworkNodeCommand> m_commands;
        private readonly IProcessStarter m_processStarter;
        private readonly IDeviceNodeParameterMapper m_mapper;
        private readonly ISystemWebBrowser m_systemWebBrowser;
        private readonly IApplicationEnvironment m_applicationEnvironment;

        /// <summary>
        /// Returns the internal list itself, so commands added later by AddCommands show up through
        /// existing references.
        /// </summary>
        public IEnumerable<IUserDefinedNetworkNodeCommand> NetworkNodeCommands => m_commands;

        public UserDefinedCommands(IAppSettings appSettings, IFileSystemService fileSystemService,
            IProcessStarter processStarter, IDeviceNodeParameterMapper parameterMapper,
            IApplicationEnvironment applicationEnvironment, ISystemWebBrowser systemWebBrowser)
        {
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));
            if (fileSystemService == null)
                throw new ArgumentNullException(nameof(fileSystemService));
            if (processStarter == null)
                throw new ArgumentNullException(nameof(processStarter));
            if (parameterMapper == null)
                throw new ArgumentNullException(nameof(parameterMapper));
            if (systemWebBrowser == null)
                throw new ArgumentNullException(nameof(systemWebBrowser));
            if (applicationEnvironment == null)
                throw new ArgumentNullException(nameof(applicationEnvironment));
            m_processStarter = processStarter;
            m_mapper = parameterMapper;
            m_systemWebBrowser = systemWebBrowser;
            m_applicationEnvironment = applicationEnvironment;
            m_commands = new List<UserDefinedNetworkNodeCommand>();
            // A null document leaves the list empty instead of failing.
            if (appSettings.UserDefinedCommands != null)
                AddCommands(appSettings.UserDefinedCommands, appSettings);
        }

        public void AddCommands(XDocument document, IAppSettings appSettings)
        {
            // Expects a root element named commands; if the document lacks it, Element returns
            // null and the loop throws NullReferenceException. Child elements with other names are
            // skipped.
            foreach (var element in document.Element("commands").Elements("command"))
            {
                m_commands.Add(new UserDefinedNetworkNodeCommand(m_processStarter, m_mapper, element, appSettings,
                    m_applicationEnvironment, m_systemWebBrowser));
            }
        }
    }
}
