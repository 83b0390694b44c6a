/*
 * Holds the state of one alarm raised for a device at an IP address, and notifies subscribers
 * through events whenever the number, label, active or acknowledged state changes. Subclasses
 * decide when an alarm ends by implementing the public Deactivate overloads, which are expected to
 * call the protected Deactivate to record the duration and the final label. Affects matches an
 * alarm to a network node by IP address. SerializeTo and DeserializeFrom write and read the same
 * XML child elements, so an alarm can be stored and rebuilt.
 */
using System;
using System.Net;
using System.Xml.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
	public abstract class Alarm : IAlarm
	{
		private uint m_number;
		private DateTime m_timestampUtc;
		private IPAddress m_deviceAddress;
		private string m_hostname;
		private string m_location;
		private string m_label;
		private bool m_isActive;
		private bool m_isAcknowledged;
		private TimeSpan? m_duration;

		public abstract void Deactivate(DateTime timeUtc);

		public abstract void ManuallyDeactivate(DateTime timeUtc);

		/// <summary>
		/// Leaves every field at its default (no address, inactive, number 0) so that
		/// DeserializeFrom can fill them afterwards.
		/// </summary>
		protected Alarm()
		{}

		protected Alarm(DateTime timestampUtc, IPAddress deviceAddress, string hostname, string location, string label)
		{
			if(deviceAddress == null) throw new ArgumentNullException(nameof(deviceAddress));
            if(label == null) throw new ArgumentNullException(nameof(label));

			m_timestampUtc = timestampUtc;
			m_deviceAddress = deviceAddress;
			// Null hostname and location become empty strings, so alarms built here never return
			// null from those getters.
			m_hostname = hostname ?? "";
			m_location = location ?? "";
			m_label = label;
			// A new alarm starts active and unacknowledged, and has no duration until it is
			// deactivated.
			m_isActive = true;
			m_isAcknowledged = false;
			m_duration = null;
		}

		public uint Number
		{
			get { return m_number; }
			set
			{
				m_number = value;
				// NumberChanged is raised on every assignment, even when the value is unchanged.
				Raise(NumberChanged);
			}
		}

		public DateTime TimestampUtc => m_timestampUtc;

	    public IPAddress DeviceAddress => m_deviceAddress;

	    public string Hostname => m_hostname;

	    public string Location => m_location;

	    public string Label
		{
			get { return m_label; }
			protected set
			{
				m_label = value; 
				Raise(LabelChanged);
			}
		}

		public event Action<IAlarm> ActiveChanged;
		public event Action<IAlarm> AcknowledgedChanged;
		public event Action<IAlarm> LabelChanged;
		public event Action<IAlarm> NumberChanged;

		public bool IsActive => m_isActive;

		public bool IsAcknowledged => m_isAcknowledged;

		public TimeSpan? Duration => m_duration;

		/// <summary>
		/// Raises AcknowledgedChanged even if the alarm was already acknowledged; Unacknowledge
		/// behaves the same way.
		/// </summary>
		public void Acknowledge()
		{
			m_isAcknowledged = true;
			Raise(AcknowledgedChanged);
		}

		public void Unacknowledge()
		{
			m_isAcknowledged = false;
			Raise(AcknowledgedChanged);
		}

		/// <summary>
		/// The duration is measured from the alarm's own timestamp, so a start of 10:00:00 and an
		/// end of 10:05:30 give 00:05:30, and an earlier end gives a negative span. The label is
		/// set through the property, so LabelChanged fires before ActiveChanged.
		/// </summary>
		protected void Deactivate(DateTime timeUtc, string label)
		{
			m_isActive = false;
			m_duration = timeUtc - m_timestampUtc;
			Label = label;
			Raise(ActiveChanged);
		}

		public bool Affects(INetworkNode node)
		{
			var device = node as IVendorDeviceNode;
			if (device == null)
				return false;
			// Nodes without an address, or whose address is in conflict, never match, because the
			// address would not identify a single device.
			if (device.IPAddress == null || device.IpConflict)
				return false;
			return device.IPAddress.Equals(m_deviceAddress);
		}

		public virtual void SerializeTo(XElement element)
		{
			element.Add(new XElement("Number", Number.ToString()));
			// The "u" format with the invariant culture writes the same text on any locale, so the
			// value can be parsed back the same way everywhere.
			element.Add(new XElement("TimestampUtc", TimestampUtc.ToString("u", System.Globalization.CultureInfo.InvariantCulture)));
			element.Add(new XElement("DeviceAddress", DeviceAddress.ToString()));
			element.Add(new XElement("Hostname", Hostname ?? ""));
			element.Add(new XElement("Location", Location ?? ""));
			element.Add(new XElement("Label", Label ?? ""));
			element.Add(new XElement("IsAcknowledged", IsAcknowledged.ToString()));
			element.Add(new XElement("IsActive", IsActive.ToString()));
			if (Duration.HasValue)
				element.Add(new XElement("Duration", Duration.Value.ToString("c")));
		}

		/// <summary>
		/// Fields are assigned directly, so no change events fire while loading. A missing Number
		/// becomes 0. Duration is read only for inactive alarms; for active ones the field keeps
		/// its previous value.
		/// </summary>
		public virtual void DeserializeFrom(XElement element)
		{
			m_number = XmlUtils.ParseNullableUint(element.Element("Number")) ?? 0;
			m_timestampUtc = XmlUtils.ParseDateTimeUtc(element.Element("TimestampUtc"));
			m_deviceAddress = XmlUtils.ParseIPAddress(element.Element("DeviceAddress"));
			m_hostname = XmlUtils.ParseStringValue(element.Element("Hostname"));
			m_location = XmlUtils.ParseStringValue(element.Element("Location"));
			m_label = XmlUtils.ParseStringValue(element.Element("Label"));
			m_isAcknowledged = XmlUtils.ParseBoolValue(element.Element("IsAcknowledged"));
			m_isActive = XmlUtils.ParseBoolValue(element.Element("IsActive"));
			if (!m_isActive)
				m_duration = XmlUtils.ParseTimeSpan(element.Element("Duration"));
		}

		/// <summary>
		/// A null delegate means there are no subscribers. Events typed Action&lt;IAlarm&gt; can be
		/// passed here because delegate contravariance converts them to Action&lt;Alarm&gt;.
		/// </summary>
		protected void Raise(Action<Alarm> action)
		{
			if (action != null)
				action.Invoke(this);
		}
	}
}
