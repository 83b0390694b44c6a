/*
 * Creates UDP receivers, which callers then start on a port.
 */
namespace DorroZa.Common
{
	public interface IUdpReceiverFactory
	{
		IUdpReceiver Create();
	}
}
