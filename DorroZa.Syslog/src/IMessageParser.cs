/*
 * Contract for turning one raw log line into a message.
 */
namespace DorroZa.Syslog
{
    public interface IMessageParser
    {
        IMessage Parse (string logMessage);
    }
}
