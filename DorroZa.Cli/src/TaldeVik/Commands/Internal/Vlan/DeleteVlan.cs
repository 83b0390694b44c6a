/*
 * Removes a VLAN by id with a single "no vlan N" command, requiring the session to be at /config
 * before and after.
 */
using DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    /// <summary>Deletes a VLAN.</summary>
    public class DeleteVlan : VlanEditCommandBase
    {
        private readonly uint m_vid;

        public DeleteVlan(uint vid)
        {
            m_vid = vid;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            ContextMustBe("/config");
            // For vid 5 this sends "no vlan 5" and expects the session to stay at /config.
            ExecNoOutput(string.Format("no vlan {0}", m_vid), "/config", "/config");
            ContextMustBe("/config");
        }
    }
}
