/*
 * Keeps the application's own node in the topology connected to the neighbor port that LLDP
 * announcements report. Announcements can arrive on any thread and are posted to the UI thread.
 * The handler finds the self node, the device with the announced chassis ID and that device's port
 * with the announced port ID. If the self node is not already connected to exactly that device and
 * port, all of its connections are replaced by a single one built by the factory. Announcements
 * are listened to only while a project is open.
 */
using System;
using System.Linq;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Controllers
{
    /// <summary>
    /// This class is responsible for tracking self information.
    /// DorroZa is this application, which is executing right now.
    /// </summary>
    public class SelfLinkController : ISelfLinkController
    {
        private readonly IGlobalState m_globalState;
        private readonly ILldpListener m_lldpListener;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ILog m_log;
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;

        private IProject m_project;

        public SelfLinkController
        (
            IGlobalState globalState,
            ILldpListener lldpListener,
            IUIThreadSynchronizer uiThreadSynchronizer,
            ILog log,
            IDorroZaConnectionFactory dorroZaConnectionFactory
        )
        {
            if(globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if(lldpListener == null)
                throw new ArgumentNullException(nameof(lldpListener));
            if(uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if(log == null)
                throw new ArgumentNullException(nameof(log));
            if(dorroZaConnectionFactory == null)
                throw new ArgumentNullException(nameof(dorroZaConnectionFactory));

            m_globalState = globalState;
            m_lldpListener = lldpListener;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_log = log;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;
        }

        public void Start()
        {
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = m_globalState.CurrentlyOpenProject;

            if(m_project != null)
                ListenToAnnouncements();
        }

        private void OnProjectChanged(IProject project)
        {
            // Reporting the same project again changes nothing.
            if(m_project == project)
                return;

            var wasNull = m_project == null;
            var nowNull = project == null;
            m_project = project;

            // Subscription changes only when moving between no project and a project. Switching
            // from one open project to another keeps the existing subscription, which then works
            // on the new m_project.
            if(wasNull && !nowNull)
                ListenToAnnouncements();
            else if(!wasNull && nowNull)
                StopListeningToAnnouncements();
        }

        private void ListenToAnnouncements()
        {
            m_lldpListener.AnnouncementEvent += OnLldpAnnouncementFromAnyThread;
        }

        private void StopListeningToAnnouncements()
        {
            m_lldpListener.AnnouncementEvent -= OnLldpAnnouncementFromAnyThread;
        }

        private void OnLldpAnnouncementFromAnyThread(LldpInformation lldpInformation)
        {
            m_uiThreadSynchronizer.CallAsync(() => OnLldpAnnouncement(lldpInformation), false);
        }

        private void OnLldpAnnouncement(LldpInformation lldpInformation)
        {
            // The project may have closed between posting and running, so it is checked again
            // here.
            if(m_project == null)
                return;

            // Only the first IDorroZaNode in the network is used.
            var dorroza = m_project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().FirstOrDefault();

            if(dorroza == null)
            {
                m_log.DebugFormat("DorroZa is not in the topology map, therefore we cannot apply the LLDP information: {0}", lldpInformation);
                return;
            }

            var neighborDevice = m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>()
                                          .FirstOrDefault(d => d.ChassisId != null && d.ChassisId.Equals(lldpInformation.ChassisId));

            if(neighborDevice == null)
            {
                m_log.DebugFormat("There are no nodes that matches the received LLDP information: {0}", lldpInformation);
                return;
            }

            var neighborPort = neighborDevice.Ports.FirstOrDefault(p => p.PortId == lldpInformation.PortId);

            if(neighborPort == null)
            {
                m_log.DebugFormat("Neighboring node has no port that matches the LLDP information: {0}", lldpInformation);
                return;
            }

            // An announcement that matches the current connection does nothing, so repeated
            // announcements do not rebuild it.
            if(dorroza.Connections.Any(c => c.Target == neighborDevice && c.DevicePort == neighborPort))
                return;

            // The connections are copied to an array first, so the loop does not enumerate
            // dorroza.Connections while they are being removed from the network.
            foreach(var connection in dorroza.Connections.ToArray())
                m_project.PhysicalNetwork.RemoveConnection(connection);

            m_project.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(dorroza, neighborDevice, neighborPort));
        }

        public void Dispose()
        {
            StopListeningToAnnouncements();

            m_globalState.CurrentlyOpenProjectChanged -= OnProjectChanged;
        }
    }
}
