/*
 * XML layout of the persisted syslog file: a Messages root holds one MessagesWithRecipients
 * element per sender, and each lists that sender's lines as repeated Messages elements with no
 * wrapping element. Both array setters turn null into an empty array, so a loaded tree never holds
 * a null array.
 */
using System.Net;
using System.Xml.Serialization;

namespace DorroZa.ApplicationServices.Syslog.Persistence
{
    public class MessagesWithRecipientDto
    {
        public MessagesWithRecipientDto()
        {
            m_messages = new MessageDto[0];
        }

        [XmlIgnore]
        public IPAddress Address { get; set; }

        [XmlAttribute("Address")]
        public string AddressAsString
        {
            get { return Address?.ToString(); }
            // IPAddress.Parse throws on text that is not a valid address, and the getter yields
            // null while no address is set.
            set { Address = IPAddress.Parse(value); }
        }

        MessageDto[] m_messages;

        [XmlElement("Messages")]
        public MessageDto[] Messages
        {
            get { return m_messages; }
            set { m_messages = value ?? new MessageDto[0]; }
        }
    }

    [XmlRoot("Messages")]
    public class MessagesRootContainerDto
    {
        public MessagesRootContainerDto()
        {
            m_messagesWithRecipients = new MessagesWithRecipientDto[0];
        }

        MessagesWithRecipientDto[] m_messagesWithRecipients;

        [XmlElement("MessagesWithRecipients")]
        public MessagesWithRecipientDto[] MessagesWithRecipients
        {
            get { return m_messagesWithRecipients; }
            set { m_messagesWithRecipients = value ?? new MessagesWithRecipientDto[0]; }
        }
    }
}
