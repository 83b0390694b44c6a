/*
 * Receives UDP datagrams on a port and raises DatagramReceived with the sender and the bytes.
 */
using System;
using System.Net;

namespace DorroZa.Common
{
	public interface IUdpReceiver
	{
		void Start(int port);
		void Stop();
		event Action<IPEndPoint, byte[]> DatagramReceived;
	}
}
