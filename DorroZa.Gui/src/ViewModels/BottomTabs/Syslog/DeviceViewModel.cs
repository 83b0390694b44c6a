/*
 * Wraps one syslog source device for display: it keeps the device's address, hostname and
 * location, builds the initial log text once from the messages passed at construction, and then
 * forwards each later message as a formatted line through the LineAddedToLogContent event.
 * Hostname and location are mirrored from an attached device node by subscribing to its change
 * events. Each change to them also raises the derived HasBothHostnameAndLocation and
 * HasOnlyHostname notifications. Without a node only the address is known, so hostname and
 * location stay empty strings. The consumer takes the initial text once through
 * TakeInitialLogContent and afterwards appends lines from the event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel
    {
        /// <summary>
        /// Device node currently subscribed to; it is replaced only through the Model setter, which
        /// detaches the handlers from the old node before attaching them to the new one.
        /// </summary>
        IDeviceNode m_model;

        /// <summary>
        /// Text built in the constructor; it becomes null after the first TakeInitialLogContent
        /// call.
        /// </summary>
        string m_initialLogContent;

        /// <summary>
        /// Shared constructor behind both public ones; the node constructor passes the node's
        /// values through null-conditional access, so a null node arrives here as a null address
        /// and is rejected with ArgumentNullException.
        /// </summary>
        DeviceViewModel(IEnumerable<Message> messages, IPAddress address, string hostname, string location)
        {
            if (messages == null) throw new ArgumentNullException(nameof(messages));
            if (address == null) throw new ArgumentNullException(nameof(address));
            Address = address;

            // ReSharper disable once AssignNullToNotNullAttribute
            Hostname = hostname ?? "";

            // ReSharper disable once AssignNullToNotNullAttribute
            Location = location ?? "";

            // Each message becomes one line in the same format ProcessMessage uses later, so
            // initial and live lines look alike; no messages give an empty string, not null.
            var logContent = new System.Text.StringBuilder();
            foreach (var message in messages)
            {
                // Add the syslog message to the initial log string.
                // This will be returned from TakeInitialLogContent
                logContent.AppendLine(FormatMessage(message));
            }

            m_initialLogContent = logContent.ToString();
        }

        /// <summary>
        /// Hostname and location are already set by the chained constructor before Model is
        /// assigned, so the Model setter here only wires up the event subscriptions.
        /// </summary>
        public DeviceViewModel(IEnumerable<Message> messages, IDeviceNode deviceNode)
            :this(messages, deviceNode?.IPAddress, deviceNode?.Hostname, deviceNode?.Location)
        {
            Model = deviceNode;
        }

        /// <summary>
        /// Hostname and location become empty strings, so both derived flags are false.
        /// </summary>
        public DeviceViewModel(IEnumerable<Message> messages, IPAddress address)
            :this(messages, address, null, null)
        {
        }

        public IDeviceNode Model
        {
            get
            {
                return m_model;
            }
            private set
            {
                // Assigning the same node again returns early, which avoids subscribing twice to
                // its events.
                if (Equals(m_model, value))
                    return;

                // Unsubscribing keeps a replaced node from updating this view model.
                if (m_model != null)
                {
                    m_model.ModelChanged -= OnDeviceModelChanged;
                    m_model.HostnameChanged -= OnDeviceHostnameChanged;
                    m_model.LocationChanged -= OnDeviceLocationChanged;
                }

                m_model = value;

                RaisePropertyChanged(nameof(Model));

                if (m_model != null)
                {
                    m_model.ModelChanged += OnDeviceModelChanged;
                    m_model.HostnameChanged += OnDeviceHostnameChanged;
                    m_model.LocationChanged += OnDeviceLocationChanged;
                }
            }
        }

        public IPAddress Address { get; }

        public bool HasBothHostnameAndLocation => !string.IsNullOrEmpty(Hostname) && !string.IsNullOrEmpty(Location);

        public bool HasOnlyHostname => !string.IsNullOrEmpty(Hostname) && string.IsNullOrEmpty(Location);

        string m_hostname;

        public string Hostname
        {
            get
            {
                return m_hostname;
            }
            private set
            {
                // Ordinal comparison suppresses notifications when the text is unchanged; the two
                // derived flags are raised as well because they read Hostname.
                if (string.Equals(m_hostname, value, StringComparison.Ordinal))
                    return;

                m_hostname = value;

                RaisePropertyChanged(nameof(HasBothHostnameAndLocation));
                RaisePropertyChanged(nameof(HasOnlyHostname));
                RaisePropertyChanged(nameof(Hostname));
            }
        }

        string m_location;

        public string Location
        {
            get
            {
                return m_location;
            }
            private set
            {
                // Same pattern as Hostname: both derived flags depend on Location too.
                if (string.Equals(m_location, value, StringComparison.Ordinal))
                    return;

                m_location = value;

                RaisePropertyChanged(nameof(HasBothHostnameAndLocation));
                RaisePropertyChanged(nameof(HasOnlyHostname));
                RaisePropertyChanged(nameof(Location));
            }
        }

        bool m_isSelected;

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected == value)
                    return;

                m_isSelected = value;

                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Hands the prebuilt log text over once: the first call returns it and clears the field,
        /// so every later call returns null.
        /// </summary>
        public string TakeInitialLogContent()
        {
            var result = m_initialLogContent;
            m_initialLogContent = null;
            return result;
        }

        public event Action<IDeviceViewModel, string> LineAddedToLogContent;

        string FormatMessage(Message message)
        {
            // The UTC timestamp is converted to local time and printed with the current culture's
            // general date/time pattern ("G") in brackets, followed by the raw line.
            return $"[{message.TimestampUtc.ToLocalTime():G}] {message.Line}";
        }

        public void ProcessMessage(Message message)
        {
            // Nothing is buffered: if no handler is attached, the formatted line is dropped.
            LineAddedToLogContent?.Invoke(this, FormatMessage(message));
        }

        /// <summary>
        /// Copies the new node's hostname and location right away instead of waiting for change
        /// events from it; null values become empty strings.
        /// </summary>
        public void UpdateModel(IDeviceNode node)
        {
            Model = node;
            Hostname = node.Hostname ?? "";
            Location = node.Location ?? "";
        }

        void OnDeviceHostnameChanged()
        {
            // Null from the node is normalized to an empty string, matching the constructor.
            Hostname = m_model.Hostname ?? "";
        }

        void OnDeviceLocationChanged()
        {
            Location = m_model.Location ?? "";
        }

        void OnDeviceModelChanged()
        {
            // Changes inside the node are surfaced as a Model notification so bindings on Model
            // read it again.
            RaisePropertyChanged("Model");
        }
    }
}
