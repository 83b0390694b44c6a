using System;
using System.Collections.Generic;

namespace DorroZa.ApplicationServices.Alarms
{
	/// <summary>
	/// Base class for device state changes. Each subclass decides in Process whether to raise an
	/// alarm, clear one or do nothing.
	/// </summary>
	public abstract class Event
	{
		/// <summary>
		/// At the event processing time, the alarm is raised, deactivated, or we do nothing. (Returns true if we did something.)
		/// </summary>
		public abstract bool Process();

		protected Event( IDevice peerDevice, DateTime timestampUtc )
		{
			// Subclasses and TextualRepresentation read PeerDevice without null checks, so it is
			// required here.
			if( peerDevice == null )
				throw new ArgumentNullException( nameof( peerDevice ) );

			this.PeerDevice = peerDevice;
			this.TimestampUtc = timestampUtc;
		}

		/// <summary>
		/// Device whose state change event it is
		/// </summary>
		public IDevice PeerDevice { get; }

		/// <summary>
		/// The time when the event took place
		/// </summary>
		public DateTime TimestampUtc { get; }

		/// <summary>
		/// Textual representation of the event for event logging
		/// </summary>
		public virtual IEnumerable<string> TextualRepresentation
		{
			get
			{
				// Round-trip "O" format keeps full precision and the UTC kind, for example
				// 2020-01-02T03:04:05.0000000Z.
				yield return TimestampUtc.ToString( "O" );
				yield return PeerDevice.IPAddress.ToString();
				// Empty strings keep the CSV column count fixed when hostname or location is null.
				yield return PeerDevice.Hostname ?? "";
				yield return PeerDevice.Location ?? "";
			}
		}
	}
}
