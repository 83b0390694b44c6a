/*
 * Describes one RADIUS server entry with address, port and password; the base Clone copies id,
 * description and authentication flag, while InternalClone here copies the rest.
 */
using System.Diagnostics.CodeAnalysis;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class RadiusServer : RadiusSettingsEntry, IRadiusServer
    {
        private string m_description;

        public string Address { get; set; }

        public int Port { get; set; }

        public string Password { get; set; }

        protected override RadiusSettingsEntry InternalClone()
        {
            return new RadiusServer
            {
                Address = Address, 
                Port = Port, 
                Password = Password,
            };
        }

        public override string Description
        {
            get
            {
                // Without its own text the description is generated from Id, so Id 3 gives "Server
                // 3"; setting null or an empty string returns to that generated text.
                return m_description ?? $"Server {Id}";
            }

            set
            {
                if (string.Equals(m_description, value, System.StringComparison.Ordinal)) return;
                m_description = string.IsNullOrEmpty(value) ? null : value;
                RaisePropertyChanged(() => Description);
            }
        }
    }
}
