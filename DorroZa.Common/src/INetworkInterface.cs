/*
 * Pairs a SharpPcap live capture device with its local CIDR address.
 */
using SharpPcap.LibPcap;

namespace DorroZa.Common
{
	public interface INetworkInterface
	{
		LibPcapLiveDevice Device { get; }
		CidrAddress LocalAddress { get; }
	}
}
