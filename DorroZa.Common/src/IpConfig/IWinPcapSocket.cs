using System;

namespace DorroZa.Common.IpConfig
{
	/// <summary>
	/// This interface provides features to communicate with other devices over <a href="http://www.winpcap.org/">WinPcap</a>.
	/// </summary>
	public interface IWinPcapSocket : IDisposable
	{
		/// <summary>
		/// Waits at most the given timeout for one incoming frame.
		/// </summary>
		DataReception ReceiveData(TimeSpan timeout);
		/// <summary>
		/// The data is sent as a raw frame on the given interface.
		/// </summary>
		void SendData(INetworkInterface networkInterface, byte[] data);
	}
}
