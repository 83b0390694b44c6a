/*
 * Base for RADIUS server and group entries, holding the shared id and authentication flag and the
 * two-step copy: subclasses build their own copy with InternalClone, then Clone fills in the
 * shared fields.
 */
using System.Diagnostics;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public abstract class RadiusSettingsEntry : WeViewModelBase, IRadiusSettingsEntry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint id;
        
        public abstract string Description { get; set; }

        protected abstract RadiusSettingsEntry InternalClone();

        public uint Id { get { return id; } set { if (id == value) return;
                id = value;
                RaisePropertyChanged(() => Id);
            } }

        private bool m_useForAuthentication;
        /// <summary>
        /// Arguments are the entry, the old value and the new value; raised only on a real change,
        /// after the property notification.
        /// </summary>
        public event System.Action<IRadiusSettingsEntry, bool, bool> UseForAuthenticationChanged;
        public bool UseForAuthentication { get { return m_useForAuthentication; } set { if (m_useForAuthentication != value)
                {
                    var previousValue = m_useForAuthentication;
                    m_useForAuthentication = value;
                    RaisePropertyChanged(() => UseForAuthentication);
                    UseForAuthenticationChanged?.Invoke(this, previousValue, value);
                }
            } }

        public IRadiusSettingsEntry Clone()
        {
            RadiusSettingsEntry rse = InternalClone();

            // Description is copied after InternalClone through the subclass's setter, so its own
            // rules apply to the copied text; the fresh copy has no subscribers, so setting its
            // flag notifies no one.
            rse.Id = Id;
            rse.Description = Description;
            rse.UseForAuthentication = UseForAuthentication;

            return rse;
        }
    }
}
