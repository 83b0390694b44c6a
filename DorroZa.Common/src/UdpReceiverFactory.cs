/*
 * Each call returns a new, separate UdpReceiver.
 */
namespace DorroZa.Common
{
    public class UdpReceiverFactory : IUdpReceiverFactory
    {
        public IUdpReceiver Create()
        {
            return new UdpReceiver();
        }
    }
}
