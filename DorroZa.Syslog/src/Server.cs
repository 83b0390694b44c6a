/*
 * Listens for syslog datagrams on UDP port 514 and fans each parsed message out to registered
 * consumers. Start creates a receiver through the factory and hooks OnUdpDatagramReceived. Each
 * datagram is decoded as UTF-8, parsed, and passed to every consumer whose sender filter is null
 * or equals the source address. Consumers share one list guarded by a lock, and each registration
 * removes itself from that list when disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using log4net;
using DorroZa.Common;

namespace DorroZa.Syslog
{
    public class Server : IServer
    {
        private readonly IMessageParser m_messageParser;
        private readonly ILog m_log;
        private readonly IUdpReceiverFactory m_udpReceiverFactory;
        private readonly List<Consumer> m_consumers = new List<Consumer> ();
        private IUdpReceiver m_udp;

        public Server (IMessageParser messageParser, ILog log, IUdpReceiverFactory udpReceiverFactory)
        {
            if (messageParser == null) {
                throw new ArgumentNullException ("messageParser");
            }
            if (log == null) {
                throw new ArgumentNullException ("log");
            }
            if (udpReceiverFactory == null) {
                throw new ArgumentNullException ("udpReceiverFactory");
            }
            m_messageParser = messageParser;
            m_log = log;
            m_udpReceiverFactory = udpReceiverFactory;
        }

        public void Start ()
        {
            // A non-null receiver marks a started server; Stop clears it so Start can be called
            // again.
            if (m_udp != null) {
                throw new InvalidOperationException ("Cannot start an already started server.");
            } else {
                m_udp = m_udpReceiverFactory.Create ();
                m_udp.DatagramReceived += OnUdpDatagramReceived;
                try {
                    m_udp.Start (514);
                } catch {
                    m_udp.DatagramReceived -= OnUdpDatagramReceived;
                    m_udp = null;
                    throw;
                }
            }
        }

        public void Stop ()
        {
            if (m_udp != null) {
                m_udp.Stop ();
                m_udp = null;
            }
        }

        private void OnUdpDatagramReceived (IPEndPoint sender, byte [] data)
        {
            // Parse errors, such as an unknown month, are logged here so that one bad datagram
            // does not throw out of the receiver's event.
            try {
                var message = m_messageParser.Parse (Encoding.UTF8.GetString (data));
                if (message != null) {
                    PassMessageOnToConsumers (sender.Address, message);
                }
            } catch (Exception ex) {
                m_log.Error ("Failed to parse syslog packet.", ex);
            }
        }

        private void PassMessageOnToConsumers (IPAddress sender, IMessage message)
        {
            lock (m_consumers) {
                // Callbacks run over a copy of the list, so a callback that disposes its own
                // registration does not break the loop. The lock is reentrant on the same thread,
                // so that removal does not block.
                foreach (var consumer in m_consumers.ToArray ()) {
                    // A null Sender receives messages from every source; Equals compares addresses
                    // by value.
                    if (consumer.Sender == null || Equals (consumer.Sender, sender)) {
                        try {
                            consumer.UserCallback (sender, message);
                        } catch (Exception ex) {
                            m_log.Error ("User callback threw exception.", ex);
                        }
                    }
                }
            }
        }

        public IDisposable RegisterConsumer (Action<IPAddress, IMessage> callback)
        {
            return RegisterConsumer (null, callback);
        }

        public IDisposable RegisterConsumer (IPAddress sender, Action<IPAddress, IMessage> callback)
        {
            // Disposing the returned consumer removes it from the list; a second Dispose finds
            // nothing to remove and has no effect.
            var consumer = new Consumer (sender, callback, theConsumer => {
                lock (m_consumers) {
                    m_consumers.Remove (theConsumer);
                }
            });
            lock (m_consumers) {
                m_consumers.Add (consumer);
            }
            return consumer;
        }

        private class Consumer : IDisposable
        {
            private readonly Action<Consumer> m_unregisterAction;

            public Consumer (IPAddress sender, Action<IPAddress, IMessage> userCallback, Action<Consumer> unregisterAction)
            {
                Sender = sender;
                UserCallback = userCallback;
                m_unregisterAction = unregisterAction;
            }

            public void Dispose ()
            {
                m_unregisterAction (this);
            }

            public IPAddress Sender { get; }
            public Action<IPAddress, IMessage> UserCallback { get; }
        }
    }
}
