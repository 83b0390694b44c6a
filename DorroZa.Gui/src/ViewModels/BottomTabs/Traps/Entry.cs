/*
 * Presents a stored trap record as a read-only, selectable row. Most properties pass straight
 * through to the model, the timestamp is shown in local time, and the device address is exposed as
 * a hex string for ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.ApplicationServices.Traps;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.Traps
{
	public class OidValuePair : IOidValuePair
	{
		public string Oid { get; set; }
		public string Value { get; set; }
	}

    public class TrapEntry : WeViewModelBase, ITrapEntry
	{
		private readonly DorroZa.ApplicationServices.Traps.TrapEntry m_model;
		private bool m_isSelected;

		public TrapEntry(DorroZa.ApplicationServices.Traps.TrapEntry model)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			m_model = model;
		}

		public string Timestamp
		{
			// Converts the stored UTC time to local time, then formats it with the current
			// culture's general date and long time pattern.
			get { return m_model.TimestampUtc.ToLocalTime().ToString("G"); }
		}

		public IPAddress DeviceAddress
		{
			get { return m_model.DeviceAddress; }
		}

		public string Hostname
		{
			get { return m_model.Hostname; }
		}

		public string Location
		{
			get { return m_model.Location; }
		}

		public string Label
		{
			get { return m_model.Label; }
		}

		public IEnumerable<OidTuple> Details
		{
			get { return m_model.Details; }
		}

		public SeverityCode Severity
		{
			get { return m_model.Severity; }
		}

		public bool IsSelected 
        { 
            set 
            {
                // Setting the same value raises no notification.
                if (m_isSelected == value)
                    return;
                m_isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
            get { return m_isSelected; }
        }

		private static string MakeSortable(IPAddress ipAddress)
		{
			return String.Join("", ipAddress.GetAddressBytes().Select(b => b.ToString("X2")));
		}

		public string SortableIpAddress
		{
			get { return MakeSortable(DeviceAddress); }
		}
	}
}
