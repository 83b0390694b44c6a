/*
 * Packet capture service that is started and stopped and lists its network interfaces. PcapStatus
 * reports whether capture is not installed, not running or ok. Callers acquire disposable handles,
 * each pairing a packet handler with a filter string. The filter string is either fixed or
 * computed separately for each network interface.
 */
using System;
using System.Collections.Generic;
using SharpPcap;

namespace DorroZa.Common
{
	public interface IWinPcapService : IDisposable
	{
		void Start();
		void Stop();
		// Get Pcap status.
		PcapStatus PcapStatus { get; }
		IWinPcapServiceHandle AcquireServiceHandle(string filterString, Action<CaptureEventArgs> packetHandler);
		IWinPcapServiceHandle AcquireServiceHandle(Func<INetworkInterface, string> getFilterString, Action<CaptureEventArgs> packetHandler);
		IEnumerable<INetworkInterface> NetworkInterfaces { get; }
	}

	public enum PcapStatus
	{
		NotInstalled,
		NotRunning,
		Ok,
	}

	public interface IWinPcapServiceHandle : IDisposable
	{
		// Returns the service that is the origin of this handle.
		IWinPcapService Service { get; }
		string GetFilterString(INetworkInterface networkInterface);
	}
}
