using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Services;
using DorroZa.Tests.DataAccess;
using log4net;
using SnmpSharpNet;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Services
{
    /// <summary>
    /// A temp folder with the program's settings stored in it. Their installation folder is the
    /// test output folder, where the build places what the program finds beside it ("GNU diff").
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dz-services-" + Guid.NewGuid().ToString("N"));

        public AppSettings Settings()
        {
            var service = new AppSettingsService(new FileSystemService(), new TestVendor(Path), LogManager.GetLogger(typeof(TempFolder)));
            return new AppSettings(service, new TestEnvironment(AppDomain.CurrentDomain.BaseDirectory));
        }

        public void Dispose() => Directory.Delete(Path, true);
    }

    internal sealed class DeviceReference : IDeviceReference
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IPAddress IpAddress { get; set; } = IPAddress.Loopback;
        public IPAddress Netmask { get; set; }
        public LldpChassisId ChassisId { get; set; }
        public string AdminPassword { get; set; }
        public string SnmpReadCommunity { get; set; } = "public";
        public Version FirmwareVersion { get; set; }
        public string Hostname { get; set; }
        public string Location { get; set; }
        public string Family { get; set; }
        public string Model { get; set; }
        public string BackupDirectory { get; set; }
        public string Architecture { get; set; }
        public string Platform { get; set; }
        public string Product { get; set; }
    }

    /// <summary>
    /// Runs UI-thread calls inline on the calling thread, one at a time as the one UI thread would:
    /// commands of several devices apply their results to the same network.
    /// </summary>
    internal sealed class InlineUiThread : IUIThreadSynchronizer
    {
        private readonly object m_gate = new object();
        public T Call<T>(Func<T> expr, bool highPriority = false) { lock (m_gate) return expr(); }
        public void Call(Action expr, bool highPriority = false) { lock (m_gate) expr(); }
        public void CallAsync(Action expr, bool highPriority = false) { lock (m_gate) expr(); }
        public void RunFramesUntil(Func<bool> predicate) { while (!predicate()) Thread.Sleep(10); }
        public TaskScheduler UITaskScheduler => TaskScheduler.Default;
    }

    /// <summary>
    /// A v2c agent on 127.0.0.1 that answers Get and GetBulk from a fixed set of values.
    /// </summary>
    internal sealed class SnmpResponder : IDisposable
    {
        private readonly Socket m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly SortedList<Oid, AsnType> m_values = new SortedList<Oid, AsnType>();
        private readonly Thread m_thread;
        private volatile bool m_stopped;

        public SnmpResponder(IEnumerable<KeyValuePair<string, AsnType>> values)
        {
            foreach (var value in values)
                m_values.Add(new Oid(value.Key), value.Value);
            m_socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            m_socket.ReceiveTimeout = 200;
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public int Port => ((IPEndPoint)m_socket.LocalEndPoint).Port;

        private void Serve()
        {
            var buffer = new byte[65536];
            while (!m_stopped)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try { length = m_socket.ReceiveFrom(buffer, ref from); }
                catch (SocketException) { continue; }
                var packet = new SnmpV2Packet();
                // A stray datagram on this port (not SNMP) is skipped; thrown here it would end the test process.
                try { packet.decode(buffer, length); }
                catch (Exception) { continue; }
                var pdu = packet.Pdu;
                var answers = pdu.Type == PduType.GetBulk
                    ? pdu.VbList.SelectMany(vb => Next(vb.Oid, pdu.MaxRepetitions)).ToList()
                    : pdu.VbList.Select(vb => new Vb(vb.Oid, m_values.TryGetValue(vb.Oid, out var v) ? v : new NoSuchInstance())).ToList();
                pdu.Type = PduType.Response;
                pdu.ErrorStatus = 0;
                pdu.ErrorIndex = 0;
                pdu.VbList.Clear();
                pdu.VbList.AddRange(answers);
                m_socket.SendTo(packet.encode(), from);
            }
        }

        private IEnumerable<Vb> Next(Oid oid, int count)
        {
            var next = m_values.Where(kv => kv.Key.CompareTo(oid) > 0).Take(count).Select(kv => new Vb(kv.Key, kv.Value)).ToList();
            return next.Count > 0 ? next : new List<Vb> { new Vb(oid, new EndOfMibView()) };
        }

        public void Dispose()
        {
            m_stopped = true;
            m_thread.Join();
            m_socket.Close();
        }
    }

    /// <summary>
    /// The trap listener's stand-in: the real hosts listen on UDP port 162.
    /// </summary>
    internal sealed class TrapHost : ISnmpTrapHost
    {
        public event Action<DateTime, IPAddress, Oid, VbCollection> TrapEvent;
        public event Action<Exception> ServerThreadFailed;
        public void Raise(IPAddress from, Oid oid, VbCollection bindings) => TrapEvent?.Invoke(DateTime.UtcNow, from, oid, bindings);
        public void Start() { }
        public void Stop() { }
        public void Dispose() { }
    }
}
