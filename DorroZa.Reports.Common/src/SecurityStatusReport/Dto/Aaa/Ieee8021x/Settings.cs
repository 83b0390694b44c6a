/*
 * Holds one IEEE 802.1X entry of an AAA configuration for the security status report, with a back
 * link to its owning Aaa.Settings. The authentication method is either a RADIUS server group or a
 * single RADIUS server, never both. Each setter clears the other field when given a non-null
 * value, and MethodAsString renders whichever one is set.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.Ieee8021x
{
    public class Settings
    {
        private Radius.ServerGroup m_serverGroupMethod;
        private Radius.Server m_serverMethod;

        public Aaa.Settings Aaa { get; set; }

        public int Id { get; set; }
        public string Description { get; set; }

        public Radius.ServerGroup ServerGroupMethod
        {
            get
            {
                return m_serverGroupMethod;
            }
            set
            {
                m_serverGroupMethod = value;
                // Assigning null leaves the server field as it was, so both fields can be null,
                // which MethodAsString shows as none selected.
                if (m_serverGroupMethod != null) m_serverMethod = null;
            }
        }
        public Radius.Server ServerMethod
        {
            get
            {
                return m_serverMethod;
            }
            set
            {
                m_serverMethod = value;
                if (m_serverMethod != null) m_serverGroupMethod = null;
            }
        }

        public string MethodAsString
        {
            get
            {
                if (m_serverGroupMethod == null && m_serverMethod == null)
                {
                    return "<none selected>";
                }
                else if (m_serverGroupMethod != null)
                {
                    return $"Radius server group {m_serverGroupMethod.Id}";
                }
                else
                {
                    return $"Radius server {m_serverMethod.Address}:{m_serverMethod.Port}";
                }
            }
        }
    }
}
