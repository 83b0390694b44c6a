/*
 * Checks that saving a project template to an XML file and loading it back keeps its content, with
 * and without a password, and that loading with the wrong password is refused. Each test instance
 * gets its own temp folder, removed when the instance is disposed. The service under test uses the
 * real file system, XML serializer and password protection. Templates are compared through a text
 * summary, so equality means equal content rather than the same objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates;
using DorroZa.Models.ProjectTemplates;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.DataAccess
{
    public class ProjectTemplateServiceTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form gives each test instance a folder of its own, so tests that write
        /// "t.xml" at the same time never share a file.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dz-template-" + Guid.NewGuid().ToString("N"));
        private readonly Service m_service;

        public ProjectTemplateServiceTests()
        {
            Directory.CreateDirectory(m_folder);
            var xml = new XmlSerializationService();
            // One XmlSerializationService instance serves both the password protection layer and
            // the IO service.
            m_service = new Service(new IoService(new PasswordProtectionService(xml), new FileSystemService(), xml));
        }

        public void Dispose() => Directory.Delete(m_folder, true);

        /// <summary>
        /// The cast throws InvalidCastException if the parser returns any other port name type for
        /// this name.
        /// </summary>
        private static TypedSinglePortName Port(string name, Version os) =>
            (TypedSinglePortName)PortNameParser.ParseSingleTaldeVikPort(name, PortType.Ethernet, os);

        /// <summary>
        /// Two switches on the same OS version, joined from port 1/1 to port 1/2, with the DorroZa
        /// connection on device a's port 1/3. The configuration bytes, positions and the reserved
        /// address differ per field, so a mix-up between fields changes the summary.
        /// </summary>
        private static IProjectTemplate MakeTemplate()
        {
            var os = Version.Parse("4.3.1");
            var a = new Device(IPAddress.Parse("127.0.0.31"), os, new byte[] { 1, 2, 3 }, new DeviceDescription("SW-8", "Switch", "hall", "a"), new Point(1, 2));
            var b = new Device(IPAddress.Parse("127.0.0.32"), os, new byte[] { 4 }, new DeviceDescription("SW-8", "Switch", "hall", "b"), new Point(3, 4));
            return new ProjectTemplate(new[] { a, b }, new[] { new Connection(a, b, Port("1/1", os), Port("1/2", os)) },
                new DorroZaConnection(a, Port("1/3", os)), new Point(5, 6), new byte[] { 9 }, new[] { IPAddress.Parse("127.0.0.40") });
        }

        /// <summary>
        /// Vertices are sorted by address, so their stored order may change without failing the
        /// test. Edges keep their stored order, and configuration bytes are joined with dots, so
        /// {1,2,3} reads "1.2.3".
        /// </summary>
        private static string Describe(IProjectTemplate t) =>
            string.Join(";", t.Graph.Vertices.OrderBy(d => d.IPAddress.ToString()).Select(d =>
                $"{d.IPAddress} {d.OsVersion} {d.Description.Hostname} {d.Position.X},{d.Position.Y} {string.Join(".", d.ConfigurationFileContents)}"))
            + "|" + string.Join(";", t.Graph.Edges.Select(c => $"{c.Source.IPAddress}:{c.SourcePort}-{c.Target.IPAddress}:{c.TargetPort}"))
            + $"|{t.DorroZaConnection.Device.IPAddress}:{t.DorroZaConnection.Port}|{t.DorroZaPosition.X},{t.DorroZaPosition.Y}|{string.Join(",", t.ReservedAddresses.Select(r => r.ToString()))}";

        /// <summary>
        /// A null password saves and loads without protection. "s3cret" goes through the password
        /// layer on both save and load.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("s3cret")]
        public void SavedTemplateLoadsBackEqual(string password)
        {
            var path = Path.Combine(m_folder, "t.xml");
            var template = MakeTemplate();

            m_service.Save(path, template, password);

            Assert.Equal(Describe(template), Describe(m_service.Load(path, password)));
        }

        /// <summary>
        /// Covers a wrong password, a missing password for a protected file, and a password given
        /// for an unprotected file. All three must raise InvalidPasswordException.
        /// </summary>
        [Theory]
        [InlineData("s3cret", "wrong")]
        [InlineData("s3cret", null)]
        [InlineData(null, "s3cret")]
        public void MismatchedPasswordIsRefused(string savedWith, string loadedWith)
        {
            var path = Path.Combine(m_folder, "t.xml");
            m_service.Save(path, MakeTemplate(), savedWith);

            Assert.Throws<InvalidPasswordException>(() => m_service.Load(path, loadedWith));
        }
    }
}
