/*
 * Describes an alarm raised for a network device: its number, UTC timestamp, device address,
 * hostname, location, label, and active and acknowledged flags. The number, label and both flags
 * each have a matching change event. Callers move the alarm's state through the acknowledge and
 * deactivate methods, test whether it concerns a node, and round-trip it through an XElement. Two
 * enums with High and Low name the SNR and temperature states.
 */
using System;
using System.Net;
using System.Xml.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IAlarm
    {
        uint Number { get; set; }
        DateTime TimestampUtc { get; }
        IPAddress DeviceAddress { get; }
        string Hostname { get; }
        string Location { get; }
        string Label { get; }
        bool IsActive { get; }
        bool IsAcknowledged { get; }
        Nullable<TimeSpan> Duration { get; }

        event Action<IAlarm> ActiveChanged;
        event Action<IAlarm> AcknowledgedChanged;
        event Action<IAlarm> LabelChanged;
        event Action<IAlarm> NumberChanged;

        void Acknowledge();
        void Unacknowledge();
        void Deactivate(DateTime timeUtc);
        void ManuallyDeactivate(DateTime timeUtc);
        bool Affects(INetworkNode node);
        void SerializeTo(XElement element);
        void DeserializeFrom(XElement element);
    }

    public enum SnrState
    {
        High,
        Low
    }

    public enum TemperatureState
    {
        High,
        Low
    }
}
