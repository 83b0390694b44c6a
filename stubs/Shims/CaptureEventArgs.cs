// Shim: SharpPcap 4.x CaptureEventArgs over the served SharpPcap 6 PacketCapture.
namespace SharpPcap
{
    /// <summary>
    /// Packet-arrival data as a class: SharpPcap 6 hands packets over as the PacketCapture ref
    /// struct, which cannot be a generic argument (Action&lt;CaptureEventArgs&gt;).
    /// </summary>
    public class CaptureEventArgs
    {
        public CaptureEventArgs(PacketCapture e)
        {
            Packet = e.GetPacket();
            Device = e.Device;
        }

        public RawCapture Packet { get; }

        public ICaptureDevice Device { get; }
    }
}
