using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;

using SnmpSharpNet;

using log4net;

namespace DorroZa.Services
{
    /// <summary>
    /// SNMP trap host (receiver) implementation that relies on the Win32 API for trap reception.
    /// </summary>
    /// <remarks>
    /// This server is meant for testing or easy development only.<br/>
    /// Proper deployment would require a server that doesn't rely on a third-party service, which may
    /// not be running on the system.
    /// </remarks>
    public class WindowsBasedSnmpTrapHost : ISnmpTrapHost, IDisposable
    {
        /// <summary>
        /// Create a trap host instance.
        /// </summary>
        /// <param name="log">Service log instance used for diagnostics output.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the input parameters is <c>null</c>.</exception>
        public WindowsBasedSnmpTrapHost(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            m_log = log;
        }

        /// <summary>
        /// Start listening to traps.
        /// </summary>
        /// <exception cref="Win32Exception">
        /// Thrown if the Win32 SNMP trap service fails to initialize.<br/>
        /// It's also possible that the caller lacks proper permissions to open the service.
        /// Try running the tests in an elevated command prompt.
        /// </exception>
        /// <remarks>It's OK if the listener is already listening to traps, this request is ignored in such a case.</remarks>
        public void Start()
        {
            if (!IsListenerStarted)
            {
                StartListeningToTrapService();
            }
        }

        /// <summary>
        /// Stop listening to traps.
        /// </summary>
        /// <remarks>It's OK if the listener isn't listening to traps, this request is ignored in such a case.</remarks>
        public void Stop()
        {
            StopListeningToTrapService();
        }

        /// <summary>
        /// Gets a value indicating whether the listener is actively listening to SNMP traps.
        /// </summary>
        public bool IsListenerStarted
        {
            // Non-null means a monitor thread was created and not yet joined by Stop; a thread
            // that died from an exception still counts as started until Stop is called.
            get { return m_thread != null; }
        }

        #region Private fields, constants, properties, methods

        private readonly ILog m_log;
        /// <summary>
        /// Manual reset so one Set wakes the monitor thread's WaitAny for good; Start resets it
        /// before each new thread, so a signal left from a previous Stop doesn't end the new thread
        /// at once.
        /// </summary>
        private readonly ManualResetEvent m_dieEvent = new ManualResetEvent(false);
        private Thread m_thread;

        #region ASN.1/SNMP constants, from http://www.ietf.org/rfc/rfc1902.txt
        /// <summary>
        /// Tag bytes compared against RealAsnAny.Type in MarshalAsnAny; each value must match the
        /// byte the SNMP API writes, or that value type falls to the default branch and throws.
        /// </summary>
        private const byte ASN_UNIVERSAL = 0x00;
        private const byte ASN_APPLICATION = 0x40;
        private const byte ASN_PRIMITIVE = 0x00;
        private const byte ASN_CONSTRUCTOR = 0x20;
        private const byte ASN_INTEGER = 0x02;
        private const byte ASN_BITS = 0x03;
        private const byte ASN_OCTETSTRING = 0x04;
        private const byte ASN_OBJECTIDENTIFIER = 0x06;
        /// <summary>
        /// Same value as ASN_INTEGER, so MarshalAsnAny has a single case for both.
        /// </summary>
        private const byte ASN_INTEGER32 = 2;
        private const byte ASN_IPADDRESS = ASN_APPLICATION | 0;
        private const byte ASN_COUNTER32 = ASN_APPLICATION | 1;
        private const byte ASN_GAUGE32 = ASN_APPLICATION | 2;
        private const byte ASN_TIMETICKS = ASN_APPLICATION | 3;
        private const byte ASN_OPAQUE = ASN_APPLICATION | 4;
        private const byte ASN_COUNTER64 = ASN_APPLICATION | ASN_PRIMITIVE | 6;
        private const byte ASN_UINTEGER32 = ASN_APPLICATION | ASN_PRIMITIVE | 7;
        /// <summary>
        /// Evaluates to 0x30: the constructor bit 0x20 combined with tag 0x10.
        /// </summary>
        private const byte ASN_SEQUENCE = ASN_UNIVERSAL | ASN_CONSTRUCTOR | ASN_PRIMITIVE | 0x10;
        #endregion

        #region Windows P/Invoke wrappers: Non-Wrapped methods

        /// <summary>
        /// Hands back a handle that is signaled when traps are waiting; SetLastError lets a failure
        /// be reported through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Mgmtapi.dll", SetLastError = true)]
        static extern bool SnmpMgrTrapListen(out IntPtr handle);

        /// <summary>
        /// The free functions take the structures by ref so the unmanaged API can release the
        /// memory it allocated for them; every successful SnmpMgrGetTrapEx output needs one
        /// matching call.
        /// </summary>
        [DllImport("Snmpapi.dll", SetLastError = true)]
        static extern void SnmpUtilVarBindListFree(ref RealSnmpVarBindList list);

        [DllImport("Snmpapi.dll", SetLastError = true)]
        static extern void SnmpUtilOctetsFree(ref RealAsnOctetString @string);

        [DllImport("Snmpapi.dll", SetLastError = true)]
        static extern void SnmpUtilOidFree(ref RealAsnObjectIdentifier oid);

        #endregion

        #region Windows P/Invoke wrappers: Wrapped methods

        /// <summary>
        /// Returns false once no trap is left in the queue, which ends the inner drain loop in the
        /// monitor thread; all out structures point at unmanaged memory owned by the caller.
        /// </summary>
        [DllImport("Mgmtapi.dll", SetLastError = true)]
        static extern bool SnmpMgrGetTrapEx(
            out RealAsnObjectIdentifier enterprise,
            out RealAsnOctetString agentAddress,
            out RealAsnOctetString sourceAddress,
            out int genericTrap, out int specificTrap,
            out RealAsnOctetString community,
            out uint timestamp,
            out RealSnmpVarBindList variableBindings);
        #endregion

        private void StartListeningToTrapService()
        {
            if (m_thread != null)
            {
                return;
            }
            // Clears a die signal left from a previous Stop before the new thread starts waiting
            // on it.
            m_dieEvent.Reset();
            m_thread = new Thread(TrapMonitorThreadEntryPoint);
            try
            {
                m_thread.Start();
            }
            catch (Exception ex)
            {
                // Clears the field so IsListenerStarted stays false and a later Start can try
                // again.
                m_thread = null;
                m_log.ErrorFormat("Failed to start thread for SNMP trap monitoring: {0}", ex);
                throw;
            }
        }

        private void StopListeningToTrapService()
        {
            if (m_thread == null)
            {
                return;
            }
            // Sets the die event, then joins, so the thread leaves its WaitAny before the field is
            // cleared; Join blocks for as long as the thread is still draining the current batch
            // of traps.
            m_dieEvent.Set();
            m_thread.Join();
            m_thread = null;
        }

        /// <summary>
        /// Takes care of releasing all resources held by this service.
        /// </summary>
        /// <remarks>
        /// After Dispose is called, this service won't be able to receive SNMP traps anymore.
        /// </remarks>
        public void Dispose()
        {
            StopListeningToTrapService();
            // Disposed only after the join, because the monitor thread waits on this event until
            // it exits.
            m_dieEvent.Dispose();
        }

        private void TrapMonitorThreadEntryPoint()
        {
            EventWaitHandle waitHandle = null;
            try
            {
                // Create a wait handle that will require us to either close it, or wait for a signal before doing another call to SnmpMgrGetTrapEx. 
                // (Won't be used to asynch-wait for the event - handle is provided only as a way to make sure our call to SnmpMgrTrapListen succeeded.)
                waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                // Closing leaves an EventWaitHandle object with no OS event of its own; its
                // SafeWaitHandle is then replaced with the handle from SnmpMgrTrapListen, so
                // WaitAny waits on the trap service handle.
                waitHandle.Close();

                // Register our wait handle with this SNMP trap consumer instance...
                IntPtr waitableHandle;
                if (!SnmpMgrTrapListen(out waitableHandle))
                {
                    // The exception is caught further down in this method, logged and reported
                    // through ServerThreadFailed; it does not reach the caller of Start.
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "SnmpMgrTrapListen");
                }
                // ownsHandle true makes Dispose in the finally block close the handle returned by
                // the trap service.
                waitHandle.SafeWaitHandle = new SafeWaitHandle(waitableHandle, true);
                // Close has already suppressed finalization of this object; registering again lets
                // the finalizer release the new handle if Dispose is never reached.
                GC.ReRegisterForFinalize(waitHandle);

                // Periodically process TRAPs, until DIE event gets signaled.
                while ((WaitHandle.WaitAny(new WaitHandle[] { m_dieEvent, waitHandle })) != 0)
                {
                    RealAsnObjectIdentifier enterprise;
                    RealAsnOctetString sourceAddress, agentAddress, community;
                    int specificTrap, genericTrap;
                    uint timestampText;
                    RealSnmpVarBindList varbindlist;
                    // Drains every queued trap before waiting again. Structures are filled in the
                    // order enterprise, source address, agent address, so the variable named
                    // sourceAddress receives the API's agent address and agentAddress receives its
                    // source address.
                    while (SnmpMgrGetTrapEx(out enterprise, out sourceAddress, out agentAddress,
                                            out genericTrap, out specificTrap, out community,
                                            out timestampText, out varbindlist))
                    {
                        try
                        {
                            // Copying the delegate to a local keeps the null check and the call on
                            // the same instance even if a handler is removed from another thread.
                            Action<DateTime, IPAddress, Oid, VbCollection> trapEvent = TrapEvent;
                            if (trapEvent != null)
                            {
                                Oid trapType = null;
                                // Only generic trap 2 (linkDown) and 3 (linkUp) are passed on; any
                                // other trap is read and then freed without raising TrapEvent.
                                if (genericTrap == 2)
                                {
                                    // TRAP_linkDown
                                    trapType = new Oid("1.3.6.1.6.3.1.1.5.3");
                                }
                                else if (genericTrap == 3)
                                {
                                    // TRAP_linkUp
                                    trapType = new Oid("1.3.6.1.6.3.1.1.5.4");
                                }
                                if (trapType != null)
                                {
                                    // If the address buffer is empty, the Value passed on is null.
                                    // An exception thrown here, including one from a handler,
                                    // skips past the inner finally and the catch below ends the
                                    // thread.
                                    trapEvent(DateTime.UtcNow, MarshalAsnIPAddress(agentAddress).Value, trapType, MakeSnmpSharpVbList(MarshalVbList(varbindlist)));
                                }
                            }
                        }
                        finally
                        {
                            // Release any resources claimed through P/Invoke methods that return non-wrapped output
                            SnmpUtilOidFree(ref enterprise);
                            // Runs even when a handler throws, so the unmanaged memory for every
                            // dequeued trap is always released.
                            SnmpUtilOctetsFree(ref sourceAddress);
                            SnmpUtilOctetsFree(ref agentAddress);
                            SnmpUtilOctetsFree(ref community);
                            SnmpUtilVarBindListFree(ref varbindlist);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and reported through ServerThreadFailed; the thread ends and
                // IsListenerStarted stays true until Stop is called.
                m_log.ErrorFormat("SNMP Trap host thread failed: {0}", ex);
                Action<Exception> serverThreadFailed = ServerThreadFailed;
                if (serverThreadFailed != null)
                {
                    serverThreadFailed(ex);
                }
                return;
            }
            finally
            {
                if (waitHandle != null)
                {
                    waitHandle.Dispose();
                }
            }
        }

        #region Value/variable binding marshalling functions

        /// <summary>
        /// Uses exact type equality, not is/as, so each wrapper type maps to exactly one
        /// SnmpSharpNet type; a new AsnAny subclass needs its own branch here or it throws.
        /// </summary>
        private SnmpSharpNet.AsnType MakeSharpSnmpValue(AsnAny value)
        {
            // Shortcut for octet strings...
            if (value.GetType() == typeof(AsnOctetString))
            {
                // Built from RawValue, not the ANSI string, so non-text octets keep their values.
                return new OctetString(((AsnOctetString)value).RawValue);
            }
            // Given our ASN type abstraction, it's easier to guess the SNMP "wrapper" ourselves, than to try getting it from the type hierarchy
            if (value.GetType() == typeof(AsnInteger32))
            {
                return new Integer32(((AsnInteger32)value).Value);
            }
            if (value.GetType() == typeof(AsnUnsignedInteger32))
            {
                return new UInteger32(((AsnUnsignedInteger32)value).Value);
            }
            if (value.GetType() == typeof(AsnCounter64))
            {
                return new Counter64(((AsnCounter64)value).Value);
            }
            if (value.GetType() == typeof(AsnBits))
            {
                // BITS has no dedicated SnmpSharpNet type here, so its bytes are passed on as
                // Opaque.
                return new Opaque(((AsnBits)value).Value);
            }
            if (value.GetType() == typeof(AsnObjectIdentifier))
            {
                return new Oid(((AsnObjectIdentifier)value).Value);
            }
            if (value.GetType() == typeof(AsnSequence))
            {
                // Sequence is created from the raw bytes copied out of the octet buffer.
                return new Sequence(((AsnSequence)value).Value);
            }
            if (value.GetType() == typeof(AsnIPAddress))
            {
                return new IpAddress(((AsnIPAddress)value).Value);
            }
            if (value.GetType() == typeof(AsnCounter32))
            {
                return new Counter32(((AsnCounter32)value).Value);
            }
            if (value.GetType() == typeof(AsnGauge32))
            {
                return new Gauge32(((AsnGauge32)value).Value);
            }
            if (value.GetType() == typeof(AsnTimeticks))
            {
                return new TimeTicks(((AsnTimeticks)value).Value);
            }
            if (value.GetType() == typeof(AsnOpaque))
            {
                return new Opaque(((AsnOpaque)value).Value);
            }

            throw new ArgumentException("Unknown ASN.1 type!", "value");
        }

        private Vb MakeSnmpSharpVb(SnmpVarBind vb)
        {
            return new Vb(new Oid(vb.Name.Value), MakeSharpSnmpValue(vb.Value));
        }

        private VbCollection MakeSnmpSharpVbList(IEnumerable<SnmpVarBind> vbListInput)
        {
            // Select is lazy, so the marshalled bindings are converted while the VbCollection is
            // being built, before the finally block frees the native list.
            return new VbCollection(vbListInput.Select(MakeSnmpSharpVb));
        }

        private IEnumerable<SnmpVarBind> MarshalVbList(RealSnmpVarBindList vbList)
        {
            // Manual marshalling of an array, of structures...
            SnmpVarBind[] vbListOutput = new SnmpVarBind[vbList.Length];
            // Elements are read one at a time at Array + i * structSize, so structSize must equal
            // the native element size; for example element 2 of a 24-byte struct starts 48 bytes
            // in.
            int structSize = Marshal.SizeOf(typeof(RealSnmpVarBind));
            for (uint i = 0; i < vbList.Length; ++i)
            {
                // ToInt32 holds pointer arithmetic to 32-bit addresses; a 64-bit pointer would
                // overflow there.
                vbListOutput[i] = MarshalSnmpVarBind((RealSnmpVarBind)Marshal.PtrToStructure(new IntPtr(vbList.Array.ToInt32() +
                                                                                                 (structSize * i)),
                                                                                              typeof(RealSnmpVarBind)));
            }
            return vbListOutput;
        }

        private SnmpVarBind MarshalSnmpVarBind(RealSnmpVarBind source)
        {
            return new SnmpVarBind
            {
                Name = MarshalAsnObjectIdentifier(source.Name),
                Value = MarshalAsnAny(source.Value)
            };
        }

        /// <summary>
        /// ASN.1 value wrapper allowing us to get rid of all those P/Invoke calls that return a pointer to ASN.1/BER-encoded
        /// value instead of Win32 structures. We can do this because our ASN.1 value type recognition is somewhat limited
        /// to cover only the primitives DorroZa needs
        /// </summary>
        /// <remarks>
        /// It would be much more proper to construct types for differing primitives.
        /// The current setup does allow us to rewrite the code, constructing the proper SNMP++ type wrappers from
        /// within MarshalAsnAny method, if need be.
        /// </remarks>
        private class AsnAny
        {
        }

        /// <summary>
        /// Value is a public field, and ToString gives, for example, "UInt32: 5".
        /// </summary>
        private class AsnAny<T> : AsnAny
        {
            public T Value;

            public override string ToString()
            {
                return string.Format("{0}: {1}", typeof(T).Name, Value);
            }
        }

        private class AsnInteger32 : AsnAny<int>
        {
        }

        private class AsnUnsignedInteger32 : AsnAny<uint>
        {
        }

        private class AsnCounter64 : AsnAny<ulong>
        {
        }

        private class AsnOctetString : AsnAny<string>
        {
            /// <summary>
            /// Keeps the exact bytes next to the ANSI-decoded Value, which MakeSharpSnmpValue uses.
            /// </summary>
            public byte[] RawValue;
        }

        private class AsnBits : AsnAny<byte[]>
        {
            public override string ToString()
            {
                return string.Format("bits: [{0}]", string.Join(@", ", Value.Select(b => b.ToString(@"X2"))));
            }
        }

        private class AsnObjectIdentifier : AsnAny<uint[]>
        {
            public override string ToString()
            {
                return string.Join(@".", Value.Select(n => n.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private class AsnSequence : AsnAny<byte[]>
        {
            public override string ToString()
            {
                return string.Format("sequence: [{0}]", string.Join(@", ", Value.Select(b => b.ToString(@"X2"))));
            }
        }

        private class AsnIPAddress : AsnAny<IPAddress>
        {
        }

        private class AsnCounter32 : AsnAny<uint>
        {
        }

        private class AsnGauge32 : AsnAny<uint>
        {
        }

        private class AsnTimeticks : AsnAny<uint>
        {
        }

        private class AsnOpaque : AsnAny<byte[]>
        {
            public override string ToString()
            {
                return string.Format("opaque: [{0}]", string.Join(@", ", Value.Select(b => b.ToString(@"X2"))));
            }
        }

        /// <summary>
        /// Wrapper around the non-native, highly variable-length DLL P/Invoke structure representing an ASN.1 type
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct RealAsnAny
        {
            // Type of the ASN.1 construct stored in the structure
            [FieldOffset(0)]
            public readonly byte Type;

            // Members of the union, explicitly described for correct alignment
            [FieldOffset(4)]
            public readonly int Number;

            [FieldOffset(4)]
            public readonly uint Unsigned32;

            [FieldOffset(4)]
            public readonly UInt64 Counter64;

            [FieldOffset(4)]
            public readonly RealAsnOctetString String;

            [FieldOffset(4)]
            public readonly RealAsnOctetString Bits;

            [FieldOffset(4)]
            public readonly RealAsnObjectIdentifier Object;

            [FieldOffset(4)]
            public readonly RealAsnOctetString Sequence;

            [FieldOffset(4)]
            public readonly RealAsnOctetString IPAddress;

            [FieldOffset(4)]
            public readonly uint Counter32;

            [FieldOffset(4)]
            public readonly uint Gauge32;

            [FieldOffset(4)]
            public readonly uint Ticks;

            [FieldOffset(4)]
            public readonly RealAsnOctetString Arbitrary;
        }

        private AsnAny MarshalAsnAny(RealAsnAny source)
        {
            // A type byte without a case throws, which ends the monitor thread through its catch.
            switch (source.Type)
            {
                case ASN_INTEGER:
                    return new AsnInteger32 { Value = source.Number };

                case ASN_UINTEGER32:
                    return new AsnUnsignedInteger32 { Value = source.Unsigned32 };

                case ASN_COUNTER64:
                    return new AsnCounter64 { Value = source.Counter64 };

                case ASN_OCTETSTRING:
                    return MarshalAsnOctetString(source.String);

                case ASN_BITS:
                    return MarshalAsnBits(source.Bits);

                case ASN_OBJECTIDENTIFIER:
                    return MarshalAsnObjectIdentifier(source.Object);

                case ASN_SEQUENCE:
                    return MarshalAsnSequence(source.Sequence);

                case ASN_IPADDRESS:
                    return MarshalAsnIPAddress(source.IPAddress);

                case ASN_COUNTER32:
                    return new AsnCounter32 { Value = source.Counter32 };

                case ASN_GAUGE32:
                    return new AsnGauge32 { Value = source.Gauge32 };

                case ASN_TIMETICKS:
                    return new AsnTimeticks { Value = source.Ticks };

                case ASN_OPAQUE:
                    return MarshalAsnOpaque(source.Arbitrary);

                default:
                    throw new ArgumentOutOfRangeException("source", @"Invalid ASN.1 type");
            }
        }

        /// <summary>
        /// Wrapper around the non-native, highly variable-length DLL P/Invoke structure representing an ASN.1 OID construct
        /// </summary>
        private struct RealAsnObjectIdentifier
        {
            public readonly uint Length;
            public readonly IntPtr Ids;
        }

        private AsnObjectIdentifier MarshalAsnObjectIdentifier(RealAsnObjectIdentifier source)
        {
            var result = new AsnObjectIdentifier { Value = new uint[source.Length] };
            for (uint i = 0; i < source.Length; ++i)
            {
                // Reads each 4-byte arc at Ids + 4 * i; for example arc 3 starts 12 bytes in. A
                // zero Length gives an empty array without touching Ids.
                result.Value[i] = (uint)Marshal.PtrToStructure(new IntPtr(source.Ids.ToInt32() + (sizeof(uint) * i)), typeof(uint));
            }
            return result;
        }

        /// <summary>
        /// Wrapper around the non-native, highly variable-length DLL P/Invoke structure representing an SNMP++ octet string construct
        /// </summary>
        private struct RealAsnOctetString
        {
            public readonly IntPtr Stream;
            public readonly UInt32 Length;
            public readonly Boolean Dynamic;
        }

        private AsnOctetString MarshalAsnOctetString(RealAsnOctetString source)
        {
            // A null Stream gives null RawValue and Value, and MakeSharpSnmpValue then passes null
            // to OctetString.
            if (source.Stream == IntPtr.Zero)
            {
                return new AsnOctetString { RawValue = null, Value = null };
            }

            return new AsnOctetString
            {
                RawValue = MarshalAsnOctetStringAsBytes(source),
                Value = Marshal.PtrToStringAnsi(source.Stream, (int)source.Length)
            };
        }

        private byte[] MarshalAsnOctetStringAsBytes(RealAsnOctetString octetString)
        {
            var result = new byte[octetString.Length];
            for (uint i = 0; i < octetString.Length; ++i)
            {
                // Copies the buffer byte by byte into managed memory, so nothing refers to the
                // native buffer after the free calls.
                result[i] = (byte)Marshal.PtrToStructure(new IntPtr(octetString.Stream.ToInt32() + (sizeof(byte) * i)), typeof(byte));
            }
            return result;
        }

        private AsnOpaque MarshalAsnOpaque(RealAsnOctetString arbitrary)
        {
            if (arbitrary.Stream == IntPtr.Zero)
            {
                return new AsnOpaque { Value = null };
            }
            return new AsnOpaque { Value = MarshalAsnOctetStringAsBytes(arbitrary) };
        }

        private AsnBits MarshalAsnBits(RealAsnOctetString bits)
        {
            if (bits.Stream == IntPtr.Zero)
            {
                return new AsnBits { Value = null };
            }
            return new AsnBits { Value = MarshalAsnOctetStringAsBytes(bits) };
        }

        private AsnSequence MarshalAsnSequence(RealAsnOctetString sequence)
        {
            if (sequence.Stream == IntPtr.Zero)
            {
                return new AsnSequence { Value = null };
            }
            return new AsnSequence { Value = MarshalAsnOctetStringAsBytes(sequence) };
        }

        private AsnIPAddress MarshalAsnIPAddress(RealAsnOctetString address)
        {
            if (address.Stream == IntPtr.Zero)
            {
                return new AsnIPAddress { Value = null };
            }
            // The IPAddress constructor accepts only 4- or 16-byte arrays and throws for any other
            // length.
            return new AsnIPAddress { Value = new IPAddress(MarshalAsnOctetStringAsBytes(address)) };
        }

        /// <summary>
        /// Wrapper around the non-native, highly variable-length DLL P/Invoke structure representing an SNMP++ variable binding construct
        /// </summary>
        private struct RealSnmpVarBind
        {
            public readonly RealAsnObjectIdentifier Name;
            public readonly RealAsnAny Value;
        }
        private struct SnmpVarBind
        {
            public AsnObjectIdentifier Name;
            public AsnAny Value;

            public override string ToString()
            {
                return string.Format("{0} = {1}", Name, Value);
            }
        }

        /// <summary>
        /// Wrapper around the non-native, highly variable-length DLL P/Invoke structure representing an SNMP++ variable binding list construct
        /// </summary>
        private struct RealSnmpVarBindList
        {
            public readonly IntPtr Array;
            public readonly uint Length;
        }
        #endregion

        #endregion

        /// <summary>
        /// Event that occurs when the trap host thread terminates abnormally.
        /// </summary>
        public event Action<Exception> ServerThreadFailed;

        /// <summary>
        /// Event that occurs when an SNMP trap is received.
        /// </summary>
        /// <remarks>
        /// Trap events come from a different thread than the one used to start/stop the listener, therefore
        /// any form of GUI manipulation within TrapEvent handlers must be marshalled to the UI thread.
        /// </remarks>
        public event Action<DateTime, IPAddress, Oid, VbCollection> TrapEvent;
    }
}
