/*
 * Checks that MessageParser turns raw syslog lines into message fields and rejects malformed ones,
 * then drives Server end to end through an in-memory receiver. Server gets that receiver from the
 * factory, so each datagram pushed with Send passes through parsing and reaches the registered
 * consumers synchronously. This lets every assertion follow straight after the sends, with no
 * waiting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using DorroZa.Common;
using DorroZa.Syslog;
using log4net;
using Xunit;

namespace DorroZa.Tests.Syslog
{
    public class MessageParserTests
    {
        /// <summary>
        /// One parser serves each test case; xUnit builds a new instance of the test class per
        /// case, so no state carries over between cases.
        /// </summary>
        private readonly MessageParser m_parser = new MessageParser();

        /// <summary>
        /// The bracketed priority is facility times eight plus severity. 34 is 4*8+2, expected as
        /// Security and Critical; 86 is 10*8+6, expected as Authorization and Informational. The
        /// second row also splits a bracketed pid off the tag and keeps the double space of a
        /// single-digit day in ToString.
        /// </summary>
        [Theory]
        [InlineData("<34>Oct 11 22:14:15 mymachine su: 'su root' failed", Facility.Security, Severity.Critical, "mymachine", "su", null, "'su root' failed", "Security, Critical, Oct 11 22:14:15, mymachine, su, 'su root' failed")]
        [InlineData("<86>Feb  5 07:03:09 sw1 sshd[412]: Accepted password", Facility.Authorization, Severity.Informational, "sw1", "sshd", 412, "Accepted password", "Authorization, Informational, Feb  5 07:03:09, sw1, sshd[412], Accepted password")]
        public void Parses_rfc3164_fields(string line, Facility facility, Severity severity, string hostname, string app, int? pid, string text, string formatted)
        {
            var message = m_parser.Parse(line);

            Assert.Equal(facility, message.Facility);
            Assert.Equal(severity, message.Severity);
            Assert.Equal(hostname, message.Hostname);
            Assert.Equal(app, message.Application.Name);
            Assert.Equal(pid, message.Application.Pid);
            Assert.Equal(text, message.Text);
            // The expected string joins the fields with commas and writes the pid back in brackets
            // only when one was parsed.
            Assert.Equal(formatted, message.ToString());
        }

        [Fact]
        public void Rfc5424_keeps_priority_and_passes_the_rest_on_as_text()
        {
            // 165 is 20*8+5, giving Local4 and Notice. Only the priority is read for this format;
            // everything after the bracket stays in Text, and timestamp and host stay null.
            var message = m_parser.Parse("<165>1 2003-10-11T22:14:15.003Z host.example.com evntslog - ID47 - An event");

            Assert.Equal(Facility.Local4, message.Facility);
            Assert.Equal(Severity.Notice, message.Severity);
            Assert.Null(message.Timestamp);
            Assert.Null(message.Hostname);
            Assert.Equal("1 2003-10-11T22:14:15.003Z host.example.com evntslog - ID47 - An event", message.Text);
        }

        /// <summary>
        /// Each row breaks the priority prefix: empty input, no brackets at all, no opening
        /// bracket, or a non-numeric value.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("no priority")]
        [InlineData("34> missing bracket")]
        [InlineData("<x>letters")]
        public void Malformed_line_gives_null(string line)
        {
            Assert.Null(m_parser.Parse(line));
        }

        [Fact]
        public void Facility_above_23_is_unknown()
        {
            // 200 is 25*8+0; facility 25 lies past the last defined code 23, so it maps to Unknown
            // and the parse still succeeds.
            Assert.Equal(Facility.Unknown, m_parser.Parse("<200>text").Facility);
        }

        [Fact]
        public void Server_delivers_parsed_datagrams_to_consumers_of_that_sender_and_survives_bad_ones()
        {
            var receiver = new FakeUdpReceiver();
            // The factory always returns the same receiver, so the test's Send calls feed this
            // server directly.
            var server = new Server(new MessageParser(), LogManager.GetLogger(typeof(MessageParserTests)), new FakeUdpReceiverFactory(receiver));
            var fromOne = new List<IMessage>();
            var fromAll = new List<IMessage>();
            server.RegisterConsumer(IPAddress.Parse("127.0.0.1"), (sender, message) => fromOne.Add(message));
            // RegisterConsumer returns a handle, and disposing that handle ends delivery to the
            // consumer.
            var all = server.RegisterConsumer((sender, message) => fromAll.Add(message));
            server.Start();

            receiver.Send("127.0.0.1", "<34>Oct 11 22:14:15 sw1 su: first");
            receiver.Send("127.0.0.1", "<34>Xyz 11 22:14:15 sw1 su: unknown month");
            receiver.Send("127.0.0.1", "garbage");
            receiver.Send("127.0.0.2", "<34>Oct 11 22:14:16 sw2 su: second");
            all.Dispose();
            receiver.Send("127.0.0.1", "<34>Oct 11 22:14:17 sw1 su: third");

            // Start must open the receiver on the standard syslog port, and a second Start on a
            // running server must throw.
            Assert.Equal(514, receiver.Port);
            Assert.Equal(new[] { "first", "third" }, fromOne.ConvertAll(m => m.Text));
            Assert.Equal(new[] { "first", "second" }, fromAll.ConvertAll(m => m.Text));
            Assert.Throws<InvalidOperationException>(() => server.Start());
        }

        private class FakeUdpReceiverFactory : IUdpReceiverFactory
        {
            private readonly IUdpReceiver m_receiver;
            public FakeUdpReceiverFactory(IUdpReceiver receiver) { m_receiver = receiver; }
            public IUdpReceiver Create() => m_receiver;
        }

        private class FakeUdpReceiver : IUdpReceiver
        {
            public int Port { get; private set; }
            public void Start(int port) { Port = port; }
            public void Stop() { }
            public event Action<IPEndPoint, byte[]> DatagramReceived;
            /// <summary>
            /// Raises the event synchronously with UTF-8 bytes and source port 514, so handlers run
            /// before Send returns.
            /// </summary>
            public void Send(string address, string text) => DatagramReceived?.Invoke(new IPEndPoint(IPAddress.Parse(address), 514), Encoding.UTF8.GetBytes(text));
        }
    }
}
