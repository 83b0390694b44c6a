/*
 * Discovers project parser classes by their full type name and hands out one parser per project
 * file format version. A static constructor scans this assembly once for types named
 * Parsers.Version_<major>_<minor>.Parser that implement IProjectParser, and keys them by the
 * version in their name. Each instance builds an Autofac container that holds the injected
 * factories and every discovered parser type, so a resolved parser gets its constructor
 * dependencies from those factories. Callers ask for CurrentParserVersion (the highest key) or
 * call GetParserFor with a version read from a file.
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
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service
{
    public class ParserManager : IParserManager
    {
        static ParserManager()
        {
            // Matches only whole names such as
            // DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.Parser, whose groups give v1
            // "1" and v2 "2". Each part is limited to 1–4 digits, so both always parse as ints
            // from 0 to 9999.
            s_parserFullTypeName = new Regex(
                @"^DorroZa\.DataAccess\.Projects\.Service\.Parsers\.Version_(?<v1>[0-9]{1,4})_(?<v2>[0-9]{1,4})\.Parser$",
                RegexOptions.Compiled | RegexOptions.Singleline);
            // A type must match the name pattern and also implement IProjectParser to be
            // registered. ToDictionary throws if two matching types give the same version, and
            // because this runs in the static constructor that failure surfaces as a
            // TypeInitializationException on first use of the class.
            s_versionedConfigFileParsers = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => s_parserFullTypeName.Match(t.FullName).Success
                            && t.GetInterfaces().Any(ifType => ifType == typeof (IProjectParser)))
                .ToDictionary(GetParserVersion, t => t);
        }

        public ParserManager(IProjectFactory projectFactory,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IVendorPortFactory vendorPortFactory,
            IOemDeviceNodeFactory oemDeviceNodeFactory,
            IOemPortFactory oemPortFactory,
            IDorroZaNodeFactory dorroZaNodeFactory,
            IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
            IPortConnectionFactory portConnectionFactory,
            IAggregatePortConnectionFactory aggregatePortConnectionFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory,
            IUnknownPortFactory unknownPortFactory)
        {
            if (projectFactory == null) throw new ArgumentNullException(nameof(projectFactory));
            if (vendorDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(vendorDeviceNodeFactory));
            if (vendorPortFactory == null) throw new ArgumentNullException(nameof(vendorPortFactory));
            if (oemDeviceNodeFactory == null) throw new ArgumentNullException(nameof(oemDeviceNodeFactory));
            if (oemPortFactory == null) throw new ArgumentNullException(nameof(oemPortFactory));
            if (dorroZaNodeFactory == null) throw new ArgumentNullException(nameof(dorroZaNodeFactory));
            if (unknownDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(unknownDeviceNodeFactory));
            if (portConnectionFactory == null) throw new ArgumentNullException(nameof(portConnectionFactory));
            if (aggregatePortConnectionFactory == null)
                throw new ArgumentNullException(nameof(aggregatePortConnectionFactory));
            if (dorroZaConnectionFactory == null) throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
            if (unknownPortFactory == null) throw new ArgumentNullException(nameof(unknownPortFactory));

            // Each parser class is constructed by the container, so the factories are registered
            // under their interfaces and any of them can appear among a parser's constructor
            // parameters.
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterInstance(projectFactory).As<IProjectFactory>();
            containerBuilder.RegisterInstance(vendorDeviceNodeFactory).As<IVendorDeviceNodeFactory>();
            containerBuilder.RegisterInstance(vendorPortFactory).As<IVendorPortFactory>();
            containerBuilder.RegisterInstance(oemDeviceNodeFactory).As<IOemDeviceNodeFactory>();
            containerBuilder.RegisterInstance(oemPortFactory).As<IOemPortFactory>();
            containerBuilder.RegisterInstance(unknownDeviceNodeFactory).As<IUnknownDeviceNodeFactory>();
            containerBuilder.RegisterInstance(dorroZaNodeFactory).As<IDorroZaNodeFactory>();
            containerBuilder.RegisterInstance(portConnectionFactory).As<IPortConnectionFactory>();
            containerBuilder.RegisterInstance(aggregatePortConnectionFactory).As<IAggregatePortConnectionFactory>();
            containerBuilder.RegisterInstance(dorroZaConnectionFactory).As<IDorroZaConnectionFactory>();
            containerBuilder.RegisterInstance(unknownPortFactory).As<IUnknownPortFactory>();
            // Parsers are registered by their concrete type only, which is the key GetParserFor
            // resolves with.
            foreach (var parser in s_versionedConfigFileParsers.Values)
                containerBuilder.RegisterType(parser).AsSelf();

            m_parserContainer = containerBuilder.Build();
        }

        private static Version GetParserVersion(Type t)
        {
            // Only called on types that already matched the pattern, so the groups are always
            // present; Version_1_2.Parser yields new Version(1, 2).
            var m = s_parserFullTypeName.Match(t.FullName);
            return new Version(
                int.Parse(m.Groups["v1"].Value, CultureInfo.InvariantCulture),
                int.Parse(m.Groups["v2"].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The highest discovered parser version. ProjectService stamps it into saved files, and
        /// UpgradeManager treats it as the upper bound for upgrades.
        /// </summary>
        public Version CurrentParserVersion => s_versionedConfigFileParsers.Keys.Max();

        /// <summary>
        /// Returns null when no parser exists for the version; ProjectService relies on this to
        /// tell newer files from unsupported ones. A two-part key such as Version.Parse("1.2")
        /// equals new Version(1, 2), so versions read from files find the discovered keys.
        /// </summary>
        public IProjectParser GetParserFor(Version v)
        {
            Type parserType;
            if (!s_versionedConfigFileParsers.TryGetValue(v, out parserType)) return null;

            // With Autofac's default lifetime each call builds a new parser instance, filled with
            // the factories registered in the constructor.
            return (IProjectParser) m_parserContainer.Resolve(parserType);
        }

        /// <summary>
        /// Shared by all instances and filled once by the static constructor; maps a format version
        /// to its parser type.
        /// </summary>
        private static readonly IDictionary<Version, Type> s_versionedConfigFileParsers;

        private static readonly Regex s_parserFullTypeName;

        private readonly IContainer m_parserContainer;
    }
}
