/*
 * Checks that a project template keeps all three links as graph edges, including the two parallel
 * a–b links. Each device gets the links touching it in the given order: a sees the two a–b links,
 * b sees all three, and c is told its template.
 */
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.ProjectTemplates;
using Xunit;

namespace DorroZa.Tests.Models
{
    public class ProjectTemplateTests
    {
        [Fact]
        public void TemplateKeepsParallelLinksAndEachDeviceSeesItsOwn()
        {
            // The devices differ only by address; version, description and position are the same
            // for all three.
            Device Make(string ip) => new Device(IPAddress.Parse(ip), new Version(5, 1, 0), new byte[0],
                new DeviceDescription("M", "F", "", ""), new Point(0, 0));
            TypedSinglePortName Port(string n) => new SingleGenericPortName(PortType.Ethernet, n);
            var a = Make("10.0.0.1");
            var b = Make("10.0.0.2");
            var c = Make("10.0.0.3");
            var links = new IConnection[]
            {
                new Connection(a, b, Port("1"), Port("1")),
                new Connection(b, a, Port("2"), Port("2")),
                new Connection(b, c, Port("3"), Port("1")),
            };

            var template = new ProjectTemplate(new[] { a, b, c }, links, new DorroZaConnection(a, Port("4")), new Point(1, 1), null, new IPAddress[0]);

            Assert.Equal(3, template.Graph.EdgeCount);
            Assert.Equal(links.Take(2), a.Connections);
            Assert.Equal(links, b.Connections);
            Assert.Same(template, c.ProjectTemplate);
        }
    }
}
