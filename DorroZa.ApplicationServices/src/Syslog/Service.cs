/*
 * Keeps per-sender buffers of syslog lines for the currently open project, and starts or stops the
 * syslog server as that project's syslog setting turns on and off. Arriving lines are passed to
 * the UI thread, appended to the sender's list, trimmed to the project's retain count and raised
 * through MessageArrived. Buffers are loaded from the project's Syslog/Messages.xml when the
 * server starts or the project changes while it runs. They are written back only on a save
 * request, and only if something changed since the last load, clear or save. SyslogBuffersReloaded
 * reports each wholesale replacement or clearing with an array snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.ApplicationServices.Syslog.Persistence;
using DorroZa.Models.Extensions;
using DorroZa.Syslog;

namespace DorroZa.ApplicationServices.Syslog
{
    public class Service : IService, IDisposable
    {
        private readonly IServer m_server;
        private readonly ITimeProvider m_timeProvider;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ISyslogSerializer m_syslogSerializer;
        private readonly IFileSystemService m_fileSystemService;
        /// <summary>
        /// Set by each buffered line and by each trim that removes lines; cleared by load, clear
        /// and save. PersistMessages writes only while it is set.
        /// </summary>
        private bool m_isDirty;
        private IProject m_project;
        private IDisposable m_registration;
        /// <summary>
        /// Maximum number of lines kept per sender, read from the project's syslog settings.
        /// </summary>
        private int m_retainCount;
        private IDictionary<IPAddress, List<Message>> m_messageBuffer = new Dictionary<IPAddress, List<Message>>();

        public Service(IServer server, 
            ITimeProvider timeProvider,
            IGlobalState globalState,
            IUIThreadSynchronizer uiThreadSynchronizer,
            ISyslogSerializer syslogSerializer,
            IFileSystemService fileSystemService)
        {
            if (server == null)
            { throw new ArgumentNullException(nameof(server)); }

            if (timeProvider == null)
            { throw new ArgumentNullException(nameof(timeProvider)); }

            if (globalState == null)
            { throw new ArgumentNullException(nameof(globalState)); }

            if (uiThreadSynchronizer == null)
            { throw new ArgumentNullException(nameof(uiThreadSynchronizer)); }

            if (syslogSerializer == null)
            { throw new ArgumentNullException(nameof(syslogSerializer)); }

            if (fileSystemService == null)
            { throw new ArgumentNullException(nameof(fileSystemService)); }

            m_server = server;
            m_timeProvider = timeProvider;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_syslogSerializer = syslogSerializer;
            m_fileSystemService = fileSystemService;

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            globalState.SaveAuxiliaryDataRequested += OnSaveAuxiliaryDataRequested;
            // The handlers are subscribed first, then the current project is applied at once,
            // which may start the server inside the constructor.
            SetNewProject(globalState.CurrentlyOpenProject);
        }

        private void OnProjectChanged(IProject project)
        {
            SetNewProject(project);
        }

        private void SetNewProject(IProject newProject)
        {
            // Unsubscribing from the previous project stops its settings changes from reaching
            // this service after the switch.
            if (m_project != null)
            {
                m_project.SettingsChanged -= OnProjectSettingsChanged;
            }

            m_project = newProject;
            
            //
            // Start/stop server in case we went from/to an old project that always had syslog disabled
            //
            if (m_registration != null && (m_project == null || !m_project.Settings.SyslogSettings.IsEnabled))
            {
                StopServer();
            }
            else if (m_registration == null && m_project != null && m_project.Settings.SyslogSettings.IsEnabled)
            {
                StartServer();
            }
            else if (m_registration != null)
            {
                //
                // The server keeps running, so only the persisted messages of the new project are loaded
                //
                ReloadPersistedMessages();
            }

            if (m_project != null)
            {
                m_project.SettingsChanged += OnProjectSettingsChanged;
                // The retain count is read after the load above. Loaded lists longer than the new
                // count stay untrimmed until that sender's next line or a change to the retain
                // count.
                m_retainCount = m_project.Settings.SyslogSettings.LineRetainCount;
            }
        }

        private void OnProjectSettingsChanged(IProjectSettings oldSettings, IProjectSettings newSettings)
        {
            //
            // Check whether messaging is enabled/disabled, update accordingly
            //
            if (oldSettings.SyslogSettings.IsEnabled != newSettings.SyslogSettings.IsEnabled)
            {
                if (newSettings.SyslogSettings.IsEnabled)
                {
                    StartServer();
                }
                else
                {
                    StopServer();
                }
            }

            if (oldSettings.SyslogSettings.LineRetainCount != newSettings.SyslogSettings.LineRetainCount)
            {
                m_retainCount = newSettings.SyslogSettings.LineRetainCount;

                TrimAll();
            }
        }

        private void TrimAll()
        {
            foreach (var l in m_messageBuffer.Values)
            {
                TrimOne(l);
            }
        }

        private void TrimOne(List<Message> lines)
        {
            // Lines are appended at the end, so removing from index 0 drops the oldest. With a
            // retain count of 100 and 105 lines, the first 5 go; a count of zero empties the list.
            if (lines.Count > m_retainCount)
            {
                lines.RemoveRange(0, lines.Count - m_retainCount);
                m_isDirty = true;
            }
        }

        private void StartServer()
        {
            // The buffer is loaded before the consumer is registered, so lines from the new server
            // session are appended to the loaded lists.
            ReloadPersistedMessages();

            m_registration = m_server.RegisterConsumer(OnMessageArrived);
            m_server.Start();
        }

        private void StopServer()
        {
            m_server.Stop();
            m_registration.Dispose();
            m_registration = null;

            // Only the in-memory buffer is cleared and the file stays on disk. Resetting m_isDirty
            // keeps a later save from overwriting the file with the empty buffer.
            ClearPersistedMessages();
        }

        private void OnMessageArrived(IPAddress address, IMessage message)
        {
            // The server's callback is not assumed to be on the UI thread; CallAsync queues the
            // buffering and the event onto it.
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                m_isDirty = true;
                BufferMessage(address, message);

                 // The event gets its own Message built with a second UtcNow reading, so its
                 // timestamp can differ slightly from the buffered copy's.
                 MessageArrived?.Invoke(new Message(address, m_timeProvider.UtcNow, message.Text));
            }, false);
        }

        private void BufferMessage(IPAddress address, IMessage message)
        {
            List<Message> messagesWithRecipient;
            // The list is created and added the first time a sender is seen.
            if (!m_messageBuffer.TryGetValue(address, out messagesWithRecipient))
            {
                m_messageBuffer.Add(address, messagesWithRecipient = new List<Message>());
            }

            messagesWithRecipient.Add(new Message(address, m_timeProvider.UtcNow, message.Text));

            TrimOne(messagesWithRecipient);
        }

        public event Action<Message> MessageArrived;

        public void Dispose()
        {
            // The server is unregistered and stopped only while it is running; buffered lines are
            // not saved here.
            if (m_registration != null)
            {
                m_registration.Dispose();
                m_server.Stop();
            }
        }

        public event Action<IDictionary<IPAddress, Message[]>> SyslogBuffersReloaded;

        private void OnSaveAuxiliaryDataRequested()
        {
            PersistMessages();
        }

        private void PersistMessages()
        {
            if (m_isDirty)
            {
                if (!m_fileSystemService.DirectoryExists(SyslogDirectoryPath))
                {
                    m_fileSystemService.CreateDirectory(SyslogDirectoryPath);
                }

                // ToDictionary hands the serializer a new dictionary over the same lists.
                m_syslogSerializer.Save(SyslogDataFilePath, m_messageBuffer.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
                m_isDirty = false;
            }
        }

        /// <summary>
        /// Each read builds a fresh snapshot of arrays, so callers cannot change the live lists
        /// through it.
        /// </summary>
        public IDictionary<IPAddress, Message[]> SyslogBuffers => MakeBufferSnapshot();

        private IDictionary<IPAddress, Message[]> MakeBufferSnapshot()
        {
            return m_messageBuffer.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray());
        }

        /// <summary>
        /// Both paths read m_project.DataDirectory, so they need a current project; the file lands
        /// at DataDirectory/Syslog/Messages.xml.
        /// </summary>
        private string SyslogDirectoryPath => Path.Combine(m_project.DataDirectory, "Syslog");
        private string SyslogDataFilePath => Path.Combine(SyslogDirectoryPath, "Messages.xml");

        private void ReloadPersistedMessages()
        {
            // Load also returns an empty dictionary for a missing file, so this check only skips
            // the call.
            m_messageBuffer = m_fileSystemService.FileExists(SyslogDataFilePath) ? m_syslogSerializer.Load(SyslogDataFilePath) : new Dictionary<IPAddress, List<Message>>();
            m_isDirty = false;
            SyslogBuffersReloaded?.Invoke(MakeBufferSnapshot());
        }

        private void ClearPersistedMessages()
        {
            m_messageBuffer.Clear();
            m_isDirty = false;
            SyslogBuffersReloaded?.Invoke(MakeBufferSnapshot());
        }

        public void ExportLogMessages(IPAddress address, string path)
        {
            // The indexer throws KeyNotFoundException for an address that has no buffered lines.
            ExportLogMessages(m_messageBuffer[address], path);
        }

        private void ExportLogMessages(IList<Message> messages, string path)
        {
            // Each line becomes "[time] text", with the UTC timestamp converted to local time and
            // formatted in the current culture's general "G" pattern.
            var converted = messages.Select(m => $"[{m.TimestampUtc.ToLocalTime():G}] {m.Line}");
            m_fileSystemService.WriteAllLines(path, converted.ToArray(), Encoding.UTF8);
        }
    }
}
