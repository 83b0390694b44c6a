/*
 * Reads and writes the per-sender syslog buffers as one UTF-8 XML file, mapping between Message
 * objects and the DTO tree. Load never throws. A missing file gives an empty dictionary, and so
 * does any failure during reading, parsing or building the dictionary, which is also logged. Save
 * overwrites the file and lets its exceptions reach the caller. Both directions create the
 * serializer from the same root type and type list, so the file shape matches when written and
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using log4net;
using System.Net;
using System.Text;

namespace DorroZa.ApplicationServices.Syslog.Persistence
{
    public class SyslogSerializer : ISyslogSerializer
    {
        private readonly IXmlSerializationService m_serializationService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly ILog m_log;

        public SyslogSerializer(IXmlSerializationService serializationService,
            IFileSystemService fileSystemService,
            ILog log)
        {
            if (serializationService == null)
            { throw new ArgumentNullException(nameof(serializationService)); }

            if (fileSystemService == null)
            { throw new ArgumentNullException(nameof(fileSystemService)); }

            if (log == null)
            { throw new ArgumentNullException(nameof(log)); }

            m_serializationService = serializationService;
            m_fileSystemService = fileSystemService;
            m_log = log;
        }

        /// <summary>
        /// A new array is built on each access; it names every DTO type in the tree for the
        /// serializer.
        /// </summary>
        private static Type[] SerializationTypes => new[] { typeof(MessagesRootContainerDto), typeof(MessagesWithRecipientDto), typeof(MessageDto) };

        public IDictionary<IPAddress, List<Message>> Load(string path)
        {
            if (!m_fileSystemService.FileExists(path))
            {
                return new Dictionary<IPAddress, List<Message>>();
            }

            try
            {
                using (var reader = m_fileSystemService.NewStreamReader(path, Encoding.UTF8))
                {
                    var serializer = m_serializationService.CreateSerializer(typeof(MessagesRootContainerDto), SerializationTypes);
                    var root = serializer.Deserialize<MessagesRootContainerDto>(reader);

                    // ToDictionary throws on two entries with the same address or on a null
                    // address, and the catch below turns that into an empty result. Each Message
                    // takes its entry's address, since stored lines carry no address of their own.
                    return root.MessagesWithRecipients.ToDictionary(dto => dto.Address, dto => dto.Messages.Select(m => new Message(dto.Address, m.TimestampUtc, m.Line)).ToList());
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Failed to load persisted syslog messages.", ex);
                return new Dictionary<IPAddress, List<Message>>();
            }
        }

        public void Save(string path, IDictionary<IPAddress, List<Message>> messages)
        {
            // With append set to false, any existing file is truncated, so the file holds only the
            // dictionary passed in.
            using (var writer = m_fileSystemService.NewStreamWriter(path, false, Encoding.UTF8))
            {
                var serializer = m_serializationService.CreateSerializer(typeof(MessagesRootContainerDto), SerializationTypes);
                serializer.Serialize(writer, new MessagesRootContainerDto
                {
                    MessagesWithRecipients = messages.Select(m => new MessagesWithRecipientDto
                    {
                        Address = m.Key,
                        Messages = m.Value.Select(m2 => new MessageDto { Line = m2.Line, TimestampUtc = m2.TimestampUtc }).ToArray()
                    }).ToArray()
                });
            }
        }
    }
}
