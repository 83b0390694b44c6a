/*
 * Message type with no members, so an instance carries nothing beyond its type.
 */
namespace DorroZa.ApplicationServices.Discovery
{
    public class NewDevicesFoundMessage
    {
        public NewDevicesFoundMessage()
        {
        }
    }
}
