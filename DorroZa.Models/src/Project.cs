using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models.LogicalNetwork;
using INetwork = DorroZa.Models.LogicalNetwork.INetwork;

namespace DorroZa.Models
{
    /// <summary>
    /// A project represents a configurable network.
    /// </summary>
    public class Project : IProject
    {
        /// <summary>
        /// Every argument is checked before any state is set, so a null never leaves a half-built
        /// project; the physical network is created last because the factory receives this project.
        /// </summary>
        public Project(DorroZa.Models.PhysicalNetwork.INetworkFactory physicalNetworkFactory,
                       string workingDirectory,
                       IProjectSettings settings,
                       INetworkFactory logicalNetworkFactory)
        {
            if (physicalNetworkFactory == null)
                throw new ArgumentNullException("physicalNetworkFactory");

            if (workingDirectory == null)
                throw new ArgumentNullException("workingDirectory");

            if (settings == null)
                throw new ArgumentNullException("settings");

            if (logicalNetworkFactory == null)
                throw new ArgumentNullException("logicalNetworkFactory");

            WorkingDirectory = workingDirectory;
            m_settings = settings;
            m_logicalNetworkFactory = logicalNetworkFactory;

            // The factory gets this project while the constructor is still running, so it sees the
            // settings and working directory already assigned.
            PhysicalNetwork = physicalNetworkFactory.Create(this);
        }

        public DorroZa.Models.PhysicalNetwork.INetwork PhysicalNetwork { get; private set; }

        public string GetAttachmentDirectory(DorroZa.Models.PhysicalNetwork.IDeviceNode device)
        {
            // The "D" format gives the hyphenated 36-character form of the id, so each device
            // always maps to the same sub-folder of the attachments root.
            return Path.Combine(DeviceAttachmentsRootDirectory, device.Id.ToString("D"));
        }

        /// <summary>
        /// Gets the working directory of this project.
        /// Sub-directories to this directory are used for, e.g., storing device configuration files.
        /// </summary>
        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// Gets the directory where our project's data can be found.
        /// </summary>
        public string DataDirectory { get { return Path.Combine(WorkingDirectory, "Data"); } }

        /// <summary>
        /// Gets the path to the directory where we store device configuration backups.
        /// </summary>
        public string BackupDirectory { get { return Path.Combine(WorkingDirectory, "Configuration Backups"); } }

        /// <summary>
        /// Gets the path to the directory where we store project attachments.
        /// </summary>
        public string ProjectAttachmentsDirectory { get { return Path.Combine(DataDirectory, "ProjectAttachments"); } }

        /// <summary>
        /// Gets the path to the directory where we store all the data attached to devices.
        /// </summary>
        public string DeviceAttachmentsRootDirectory { get { return Path.Combine(DataDirectory, "DeviceAttachments"); } }

        /// <summary>
        /// Occurs after <see cref="Settings"/> are changed.
        /// </summary>
        public event Action<IProjectSettings/* old*/, IProjectSettings/* new*/> SettingsChanged;

        /// <summary>
        /// Gets or sets the project settings.
        /// </summary>
        public IProjectSettings Settings
        {
            get { return m_settings; }
            set
            {
                // Reference comparison: assigning the same settings object again raises no event
                // and does not mark the project dirty.
                if (m_settings != value)
                {
                    var old = m_settings;
                    m_settings = value;

                    // The handler is copied to a local first so that a subscriber leaving between
                    // the null check and the call cannot cause a null reference.
                    var s = SettingsChanged;
                    if (s != null)
                        s(old, value);

                    // Dirty is set after the event, so SettingsChanged handlers still see the
                    // previous dirty state.
                    IsDirty = true;
                }
            }
        }

        public string FileName { get; set; }

        /// <summary>
        /// Gets the name of this project.
        /// If <c><see cref="FileName"/> == null</c> the value of this property is <c>null</c> as well;
        /// otherwise the value is <see cref="Path.GetFileNameWithoutExtension"/>(<see cref="FileName"/>).
        /// </summary>
        public string Name
        {
            // For example, a FileName of "C:\Projects\Plant.wcp" gives the name "Plant".
            get { return FileName != null ? Path.GetFileNameWithoutExtension(FileName) : null; }
        }

        /// <summary>
        /// Gets or sets the password used for encrypting the configuration of this project;
        /// This may be <c>null</c> or the empty string, in which case password encryption is disabled.
        /// </summary>
        public string Password
        {
            get { return m_password; }
            set
            {
                // String comparison by value; switching between null and the empty string still
                // counts as a change and marks the project dirty, although both mean no
                // protection.
                if (m_password != value)
                {
                    m_password = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this project is password protected.
        /// </summary>
        public bool IsPasswordProtected { get { return !string.IsNullOrEmpty(Password); } }

        /// <summary>
        /// Gets a value indicating whether this project has a valid name.
        /// </summary>
        public bool HasValidName { get { return !string.IsNullOrEmpty(FileName); } }

        /// <summary>
        /// Occurs after <see cref="IsDirty"/> is changed.
        /// </summary>
        public event Action IsDirtyChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this project has unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty; }
            set
            {
                // IsDirtyChanged fires only on a real change, so setting the same value twice
                // raises it once.
                if (m_isDirty != value)
                {
                    m_isDirty = value;
                    var d = IsDirtyChanged;
                    if (d != null)
                        d();
                }
            }
        }

        /// <summary>
        /// Occurs after a new logical network has been created.
        /// </summary>
        public event Action<IProject, DorroZa.Models.LogicalNetwork.INetwork> LogicalNetworkCreated;

        /// <summary>
        /// Occurs after a logical network has been detroyed.
        /// </summary>
        public event Action<IProject, DorroZa.Models.LogicalNetwork.INetwork> LogicalNetworkDestroyed;

        /// <summary>
        /// Gets a list of all available logical networks.
        /// </summary>
        public IEnumerable<DorroZa.Models.LogicalNetwork.INetwork> LogicalNetworks { get { return m_logicalNetworks; } }

        /// <summary>
        /// Creates a new <see cref="INetwork"/> with a given <paramref name="name"/>.
        /// The network will be based on this project's <see cref="PhysicalNetwork"/>.
        /// </summary>
        /// <param name="name">The name of the new network.</param>
        /// <returns>The created network.</returns>
        /// <exception cref="ArgumentException"><paramref name="name"/> is already in use by an exitsing network.</exception>
        public DorroZa.Models.LogicalNetwork.INetwork CreateLogicalNetwork(string name)
        {
            // Names are compared with ordinal, case-sensitive string equality, so "Net" and "net"
            // can exist side by side.
            if (m_logicalNetworks.FirstOrDefault(ln => ln.Name == name) != null)
                throw new ArgumentException(string.Format("There exists already a logical network of name {0}", name), "name");

            var result = m_logicalNetworkFactory.Create(name, PhysicalNetwork);
            // The network is stored before LogicalNetworkCreated is raised, so handlers already
            // find it in LogicalNetworks.
            m_logicalNetworks.Add(result);
            var created = LogicalNetworkCreated;
            if (created != null)
                created(this, result);
            return result;
        }

        /// <summary>
        /// Destroys a logical network.
        /// </summary>
        /// <param name="logicalNetwork">The network to be destroyed.</param>
        public void DestroyLogicalNetwork(DorroZa.Models.LogicalNetwork.INetwork logicalNetwork)
        {
            // Destroying a network that is not in the list, or destroying one twice, does nothing
            // and raises no event.
            if (m_logicalNetworks.Remove(logicalNetwork))
            {
                var destroyed = LogicalNetworkDestroyed;
                if (destroyed != null)
                    destroyed(this, logicalNetwork);
            }
        }

        private IProjectSettings m_settings;
        private readonly INetworkFactory m_logicalNetworkFactory;
        private bool m_isDirty;
        private string m_password;
        private readonly IList<DorroZa.Models.LogicalNetwork.INetwork> m_logicalNetworks = new List<DorroZa.Models.LogicalNetwork.INetwork>();
    }

    public class ProjectFactory : IProjectFactory
    {
        public ProjectFactory(DorroZa.Models.PhysicalNetwork.INetworkFactory physicalNetworkFactory,
                              DorroZa.Models.LogicalNetwork.INetworkFactory logicalNetworkFactory)
        {
            if (physicalNetworkFactory == null)
                throw new ArgumentNullException("physicalNetworkFactory");

            if (logicalNetworkFactory == null)
                throw new ArgumentNullException("logicalNetworkFactory");

            m_physicalNetworkFactory = physicalNetworkFactory;
            m_logicalNetworkFactory = logicalNetworkFactory;
        }

        /// <summary>
        /// Null arguments are not checked here; the Project constructor rejects them.
        /// </summary>
        public IProject Create(string workingDirectory, IProjectSettings settings)
        {
            return new Project(m_physicalNetworkFactory, workingDirectory, settings, m_logicalNetworkFactory);
        }

        private readonly DorroZa.Models.PhysicalNetwork.INetworkFactory m_physicalNetworkFactory;
        private readonly DorroZa.Models.LogicalNetwork.INetworkFactory m_logicalNetworkFactory;
    }
}
