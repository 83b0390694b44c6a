/*
 * Discovers upgrader classes named Parsers.Version_<major>_<minor>.Upgrader that implement
 * IProjectUpgrader and runs them in version order on a freshly loaded project. The static
 * constructor keys upgrader types by the version in their name. Each instance builds an Autofac
 * container with IFileSystemService and IXmlIo so upgraders can take them in their constructors.
 * Upgrade takes the file's version and IParserManager.CurrentParserVersion as its bounds.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DorroZa.Common;
using Version = System.Version;
using DorroZa.DataAccess.Projects.Service.Parsers;
using DorroZa.Models;

namespace DorroZa.DataAccess.Projects.Service
{
    public class UpgradeManager : IUpgradeManager
    {
        static UpgradeManager()
        {
            // This pattern has no end anchor, so any type whose full name starts with
            // Version_<major>_<minor>.Upgrader matches. Each part still has 1–4 digits.
            s_upgraderFullTypeName = new Regex(
               @"^DorroZa\.DataAccess\.Projects\.Service\.Parsers\.Version_(?<v1>[0-9]{1,4})_(?<v2>[0-9]{1,4})\.Upgrader",
               RegexOptions.Compiled | RegexOptions.Singleline);
            // ToDictionary throws if two matching types yield the same version, which fails type
            // initialization.
            s_versionedUpgraders = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => s_upgraderFullTypeName.Match(t.FullName).Success
                            && t.GetInterfaces().Any(ifType => ifType == typeof (IProjectUpgrader)))
                .ToDictionary(GetUpgraderVersion, t => t);
        }

        public UpgradeManager(IFileSystemService fileSystemService, IXmlIo xmlIo, IParserManager parserManager)
        {
            m_parserManager = parserManager;

            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterInstance(fileSystemService).As<IFileSystemService>();
            containerBuilder.RegisterInstance(xmlIo).As<IXmlIo>();

            foreach (var upgrader in s_versionedUpgraders.Values)
                containerBuilder.RegisterType(upgrader).AsSelf();

            m_upgraderContainer = containerBuilder.Build();
        }

        private static Version GetUpgraderVersion(Type t)
        {
            var m = s_upgraderFullTypeName.Match(t.FullName);
            return new Version(
                      int.Parse(m.Groups["v1"].Value, CultureInfo.InvariantCulture),
                      int.Parse(m.Groups["v2"].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Runs each upgrader whose version is above the file's version and no higher than the
        /// current parser version, in ascending order. Example: a 1.0 file with upgraders 1.1, 1.3
        /// and 2.0 and current parser 1.3 runs 1.1 then 1.3 and skips 2.0.
        /// </summary>
        public void Upgrade(IProject project, string workingDirectory, Version currentVersion)
        {
            var appliableUpgradeVersions = s_versionedUpgraders.Keys
                .Where(v => v > currentVersion && v <= m_parserManager.CurrentParserVersion)
                .OrderBy(v => v);
            foreach (var v in appliableUpgradeVersions)
            {
                // Each upgrader is built by the container, so it receives the registered file
                // system and XML services.
                var upgrader = (IProjectUpgrader) m_upgraderContainer.Resolve(s_versionedUpgraders[v]);
                upgrader.Upgrade(project, workingDirectory);
            }
        }

        private readonly IParserManager m_parserManager;

        private static readonly IDictionary<Version, Type> s_versionedUpgraders;

        private static readonly Regex s_upgraderFullTypeName;

        private readonly IContainer m_upgraderContainer;
    }
}
