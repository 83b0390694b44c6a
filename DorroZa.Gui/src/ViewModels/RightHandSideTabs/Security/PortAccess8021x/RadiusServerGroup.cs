/*
 * Describes a named group of RADIUS servers, keeping the member list and a comma-separated summary
 * of member descriptions for display. Replacing the member list raises change notifications for
 * both the list and the summary.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class RadiusServerGroup : RadiusSettingsEntry, IRadiusServerGroup
    {
        private ObservableCollection<IRadiusServer> m_servers;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_description;

        public RadiusServerGroup()
        {
            m_servers = new ObservableCollection<IRadiusServer>();
        }
        
        public ObservableCollection<IRadiusServer> Servers { get { return m_servers; } set { if (Equals(m_servers, value)) return;
                // The held list is never null, so the equality test above lets null through to
                // this check and assigning null always throws.
                if (value == null) throw new ArgumentNullException(nameof(value));
                m_servers = value;
                this.RaisePropertyChanged(() => ServersAsString);
                RaisePropertyChanged(() => Servers);
            } }

        [NotNull]
        public string ServersAsString => string.Join(", ", m_servers.Select(s => string.IsNullOrEmpty(s.Description) ? $"<Server {s.Id}>" : s.Description));

        protected override RadiusSettingsEntry InternalClone()
        {
            return new RadiusServerGroup
            {
                Servers = new ObservableCollection<IRadiusServer>(Servers.Select(s => (IRadiusServer)s.Clone()))
            };
        }

        public override string Description
        {
            get => m_description;
            set
            {
                if (string.Equals(m_description, value, StringComparison.Ordinal)) return;
                m_description = value;
                RaisePropertyChanged(() => Description);
            }
        }
    }
}
