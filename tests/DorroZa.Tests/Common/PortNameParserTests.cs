/*
 * Pins how PortNameParser reads port names and port lists per firmware flavour. The 4.x text uses
 * a space after the type, a slash between slot and port, and dash ranges. The 5.x text uses
 * lower-case eth/dsl/agg names with an underscore slot separator: 5.0 lists use dash ranges, while
 * the 5.1 and later rows use "..". Tests cover single names, list expansion, types carried to
 * untyped entries, resolving untyped names against a device's port set, and whole-list validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Common
{
    public class PortNameParserTests
    {
        /// <summary>
        /// Unqualified names are the port part only on 4.x ("1/2") but the whole lower-case name on
        /// 5.x ("eth1_2"), and 4.x qualified names add an upper-case type. "eth2-5" on 5.4.0 is one
        /// port, slot 2 number 5, not a range.
        /// </summary>
        [Theory]
        [InlineData("3", "4.16.0", typeof(SingleTaldeVik4xPortName), PortType.Ethernet, null, 3u, "3", "ETH 3")]
        [InlineData("eth 1/2", "4.16.0", typeof(SingleTaldeVik4xPortName), PortType.Ethernet, 1u, 2u, "1/2", "ETH 1/2")]
        [InlineData("dsl 2", "4.21.0", typeof(SingleTaldeVik4xPortName), PortType.Dsl, null, 2u, "2", "DSL 2")]
        [InlineData("eth 1_2", "5.0.0", typeof(SingleTaldeVik5xPortName), PortType.Ethernet, 1u, 2u, "eth1_2", "eth1_2")]
        [InlineData("dsl 4", "5.0.3", typeof(SingleTaldeVik5xPortName), PortType.Dsl, null, 4u, "dsl4", "dsl4")]
        [InlineData("eth1", "5.1.0", typeof(SingleTaldeVik5xPortName), PortType.Ethernet, null, 1u, "eth1", "eth1")]
        [InlineData("eth2-5", "5.4.0", typeof(SingleTaldeVik5xPortName), PortType.Ethernet, 2u, 5u, "eth2_5", "eth2_5")]
        public void ParsesASinglePortPerFirmwareFlavour(string text, string firmware, Type kind, PortType type, uint? slot, uint number, string unqualified, string qualified)
        {
            // The Ethernet argument is the type used when the text names none, as in the row "3".
            var port = PortNameParser.ParseSingleTaldeVikPort(text, PortType.Ethernet, Version.Parse(firmware));

            Assert.IsType(kind, port);
            Assert.Equal(type, port.Type);
            Assert.Equal(slot, port.Slot);
            Assert.Equal(number, port.Number);
            Assert.Equal(unqualified, port.UnqualifiedName);
            Assert.Equal(qualified, port.QualifiedName);
        }

        [Theory]
        [InlineData("eth 1,2-4", "4.16.0", "1,2,3,4")]
        [InlineData("eth 1_1-1_2,dsl 3", "5.0.0", "eth1_1,eth1_2,dsl3")]
        [InlineData("eth1..eth3,dsl1", "5.1.0", "eth1,eth2,eth3,dsl1")]
        public void ExpandsPortListsIntoSinglePorts(string list, string firmware, string expected)
        {
            var ports = PortNameParser.ParseTaldeVikPorts(list, Version.Parse(firmware)).ToList();
            var allPorts = new HashSet<SingleTaldeVikPortName>();

            // With an empty set of device ports, ranges still expand into consecutive single
            // ports, e.g. "2-4" into 2, 3 and 4, and "1_1-1_2" into eth1_1 and eth1_2.
            var flattened = PortNameParser.FlattenPortRanges(ports, allPorts);

            Assert.Equal(expected, string.Join(",", flattened.Select(p => p.UnqualifiedName)));
        }

        [Fact]
        public void UntypedPortsTakeTheTypeOfTheElementBefore()
        {
            // Traced: "2-3" inherits DSL from "dsl 1"; "A1" is an aggregate; "4" is still DSL, so
            // the aggregate entry does not change the type carried to later untyped numbers.
            var ports = PortNameParser.ParseTaldeVik4xPorts("dsl 1,2-3,A1,4").ToList();

            Assert.Equal(new SingleTaldeVik4xPortName(PortType.Dsl, 1), ports[0]);
            Assert.Equal(new TaldeVik4xPortNameRange(PortType.Dsl, 2, 3), ports[1]);
            Assert.Equal(new SingleTaldeVik4xPortName(PortType.Aggregate, 1), ports[2]);
            Assert.Equal(new SingleTaldeVik4xPortName(PortType.Dsl, 4), ports[3]);
        }

        [Fact]
        public void ResolvesUntypedNamesAgainstTheDevicePorts()
        {
            // The device has Ethernet 1/1, 1/2 and 2/1 and a DSL 3/1, so resolution can be checked
            // against both type and slot.
            var allPorts = new HashSet<SingleTaldeVikPortName>
            {
                new SingleTaldeVik4xPortName(PortType.Ethernet, 1u, 1u),
                new SingleTaldeVik4xPortName(PortType.Ethernet, 1u, 2u),
                new SingleTaldeVik4xPortName(PortType.Ethernet, 2u, 1u),
                new SingleTaldeVik4xPortName(PortType.Dsl, 3u, 1u),
            };
            var names = new BasePortName[]
            {
                new UntypedPortNameRange(null, 2, 1, 1, 2),
                new UntypedSinglePortName(null, 3, 1),
            };

            var resolved = PortNameParser.ResolvePortNames(names, allPorts).ToList();

            // The untyped range selects only the device ports between its ends, 1/2 and 2/1,
            // leaving out 1/1. The untyped single 3/1 becomes DSL because that is the type of the
            // device's port 3/1. Ethernet ports print without a type, and others print with one.
            Assert.Equal(new[] { "1/2", "2/1", "DSL 3/1" }, resolved.Select(p => p.ToString()));
        }

        /// <summary>
        /// Rows as the parser judges them: on 4.16 a slotted range must give the slot at both ends;
        /// on 5.0 a list may not start untyped, though a bare number after a typed entry passes; on
        /// 5.1 a range may not change type and a space after the type is rejected.
        /// </summary>
        [Theory]
        [InlineData("eth 1/2-4", "4.16.0", false)]
        [InlineData("eth 1/2-1/4,A1-A2", "4.16.0", true)]
        [InlineData("1_2", "5.0.0", false)]
        [InlineData("eth 1_2,3", "5.0.0", true)]
        [InlineData("eth1..dsl3", "5.1.0", false)]
        [InlineData("eth 1", "5.1.0", false)]
        [InlineData("agg1..agg2,eth1-2", "5.2.0", true)]
        public void ValidatesPortListsForTheFirmware(string list, string firmware, bool valid)
        {
            Assert.Equal(valid, PortNameParser.IsValidPortList(list, Version.Parse(firmware)));
        }
    }
}
