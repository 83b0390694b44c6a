/*
 * Presents one alarm from the alarm services layer as a list row, with every displayed property
 * read straight from the wrapped service object, so nothing is cached here. The constructor
 * subscribes to the alarm's change events and passes each resulting property-change notification
 * to the UI thread synchronizer's CallAsync. Setting IsAcknowledged forwards to the service
 * object, and MatchesSearchTerm tests the row against a free-text filter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.AlarmList
{
    public class AlarmViewModel : WeViewModelBase, IAlarmViewModel
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public AlarmViewModel([Nullable] INetworkNode networkNode, IAlarm serviceObject, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (serviceObject == null)
                throw new ArgumentNullException("serviceObject");

            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");

            NetworkNode = networkNode;
            ServiceObject = serviceObject;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            // An activity change re-raises Duration, Label and Number as well as IsActive, so
            // bindings to those values read them again too.
            ServiceObject.ActiveChanged += alarm => m_uiThreadSynchronizer.CallAsync(() =>
            {
                RaisePropertyChanged(() => IsActive);
                RaisePropertyChanged(() => Duration);
                RaisePropertyChanged(() => Label);
                RaisePropertyChanged(() => Number);
            });
            ServiceObject.LabelChanged += alarm => m_uiThreadSynchronizer.CallAsync(() => RaisePropertyChanged(() => Label));
            ServiceObject.AcknowledgedChanged += alarm => m_uiThreadSynchronizer.CallAsync(() => RaisePropertyChanged(() => IsAcknowledged));
            ServiceObject.NumberChanged += alarm => m_uiThreadSynchronizer.CallAsync(() => RaisePropertyChanged(() => Number));
        }

        public uint Number => ServiceObject.Number;

        /// <summary>
        /// The service keeps UTC; the row shows local time, and search matches against this local
        /// value.
        /// </summary>
        public DateTime Timestamp => ServiceObject.TimestampUtc.ToLocalTime();

        public TimeSpan? Duration => ServiceObject.Duration;

        public IPAddress DeviceAddress => ServiceObject.DeviceAddress;

        public string Hostname => ServiceObject.Hostname;

        public string Location => ServiceObject.Location;

        public string Label => ServiceObject.Label;

        public bool IsActive => ServiceObject.IsActive;

        public IAlarm ServiceObject { get; }

        public string SortableIpAddress => DeviceAddress == null ? null : string.Join("",
            DeviceAddress.GetAddressBytes().Select(b => b.ToString("X2")));

        public bool IsAcknowledged
        {
            get { return ServiceObject.IsAcknowledged; }
            set
            {
                // Setting the current value does nothing, so Acknowledge or Unacknowledge is not
                // called again and no notification is raised.
                if (IsAcknowledged == value)
                    return;

                if (value)
                    ServiceObject.Acknowledge();
                else
                    ServiceObject.Unacknowledge();

                RaisePropertyChanged(() => IsAcknowledged);
            }
        }

        public INetworkNode NetworkNode { get; }

        /// <summary>
        /// Null or empty matches every alarm. Hostname, location, label and the two status words
        /// compare case-insensitively; number, address, duration ("01:02:03" for 1h 2m 3s) and
        /// timestamp are plain substring checks. "Active" and "Acknowledged" count only while the
        /// flag is set, so "ack" finds acknowledged alarms.
        /// </summary>
        public bool MatchesSearchTerm(string searchExpression)
        {
            if (string.IsNullOrEmpty(searchExpression))
                return true;

            return Hostname.IndexOf(searchExpression, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   Location.IndexOf(searchExpression, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   Label.IndexOf(searchExpression, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   Number.ToString(CultureInfo.CurrentUICulture).Contains(searchExpression) ||
                   (DeviceAddress != null && DeviceAddress.ToString().Contains(searchExpression)) ||
                   (Duration.HasValue && Duration.Value.ToString(@"hh\:mm\:ss").Contains(searchExpression)) ||
                   Timestamp.ToString("G", CultureInfo.CurrentUICulture).Contains(searchExpression) ||
                   (IsActive && "Active".IndexOf(searchExpression, StringComparison.OrdinalIgnoreCase) >= 0) ||
                   (IsAcknowledged && "Acknowledged".IndexOf(searchExpression, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
