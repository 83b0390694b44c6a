using System;

namespace DorroZa.Models.PhysicalNetwork
{
    public class DeviceBaseline : IDeviceBaseline
    {
        private string m_backupBaseline;

        /// <summary>
        /// Occurs after a new configuration backup has been set as baseline.
        /// </summary>
        public event Action<IDeviceBaseline/* this*/> BackupBaselineChanged;

        /// <summary>
        /// Gets or sets the hash of the device backup to be used as baseline for this device.
        /// May be <c>null</c> if no backup was present when the project was created.
        /// If this value is changed <see cref="BackupBaselineChanged"/> is raised.
        /// </summary>
        public String BackupBaseline
        {
            get { return m_backupBaseline; }
            set
            {
                // Object.Equals handles null on either side, so changing from null to a hash and
                // back both raise the event.
                if (!Object.Equals(m_backupBaseline, value))
                {
                    m_backupBaseline = value;
                    var c = BackupBaselineChanged;
                    if (c != null)
                        c(this);
                }
            }
        }
    }
}
