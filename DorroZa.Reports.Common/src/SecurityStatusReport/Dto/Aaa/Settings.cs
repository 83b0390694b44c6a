/*
 * Gathers one device's AAA configuration for the security status report: login method, local user
 * databases, RADIUS, TACACS, MAC filter lists and 802.1X entries. Each Has… property lets the
 * report skip an empty section, treating null and empty arrays alike. The MAC filter and 802.1X
 * setters keep the children's back links consistent by detaching old children and attaching new
 * ones to this instance.
 */
using System.Linq;
using DorroZa.Common;
using DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Ieee8021x;
using DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.LocalUser;
using DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.MacFilter;
using DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Radius;
using DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Tacacs;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa
{
    public class Settings
    {
        private Ieee8021x.Settings[] m_ieee8021xSettings;

        public Device Device { get; set; }
        public LoginMethod LoginMethod { get; set; }

        public bool HasLocalUserDatabases
        {
            get { return LocalUserDatabases?.Length > 0; }
        }
        public Database[] LocalUserDatabases { get; set; }

        public bool HasRadiusSettings
        {
            // True only when at least one RADIUS entry has a server group or server, so a
            // non-empty array of empty entries counts as false; the == true comparison turns a
            // null array's null result into false.
            get { return RadiusSettings?.Any(s => s.HasServerGroups || s.HasServers) == true; }
        }
        public Radius.Settings[] RadiusSettings { get; set; }

        public bool HasTacacsSettings
        {
            get { return TacacsSettings?.Any(s => s.HasServerGroups || s.HasServers) == true; }
        }
        public Tacacs.Settings[] TacacsSettings { get; set; }

        public bool HasMacFilterLists
        {
            get { return MacFilterLists?.Length > 0; }
        }
        public MacFilter.List[] MacFilterLists
        {
            get
            {
                return m_macFilterLists;
            }
            set
            {
                // Old lists lose their Aaa link before new ones gain it, so a list present in both
                // arrays ends up linked here, while dropped lists no longer point back.
                m_macFilterLists?.ForEach(e => e.Aaa = null);
                m_macFilterLists = value;
                m_macFilterLists?.ForEach(e => e.Aaa = this);
            }
        }
        private MacFilter.List[] m_macFilterLists;

        public bool HasIeee8021xSettings
        {
            get { return Ieee8021xSettings?.Length > 0; }
        }
        public Ieee8021x.Settings[] Ieee8021xSettings
        {
            get
            {
                return m_ieee8021xSettings;
            }
            set
            {
                // Same detach-then-attach order as the MAC filter setter, keeping each 802.1X
                // entry's Aaa link on the instance that currently holds it.
                m_ieee8021xSettings?.ForEach(e => e.Aaa = null);
                m_ieee8021xSettings = value;
                m_ieee8021xSettings?.ForEach(e => e.Aaa = this);
            }
        }
    }
}
