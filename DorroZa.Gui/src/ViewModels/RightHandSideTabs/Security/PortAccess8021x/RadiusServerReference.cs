/*
 * Names a RADIUS server or server group by kind and name, shows it as for example "Group: core",
 * and compares by value so two references with the same kind and name count as equal.
 */
using System.Diagnostics.CodeAnalysis;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class RadiusServerReference
    {
        public bool IsServerGroup { get; set; }
        public string Name { get; set; }

        public string Description => $"{(IsServerGroup ? "Group" : "Server")}: {Name}";
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types means an instance of a derived type never equals a
            // base instance, even with the same kind and name.
            if (obj.GetType() != GetType()) return false;
            return Equals((RadiusServerReference)obj);
        }

        protected bool Equals(RadiusServerReference other)
        {
            return IsServerGroup == other.IsServerGroup && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (IsServerGroup.GetHashCode()*397) ^ (Name?.GetHashCode() ?? 0);
            }
        }
    }
}
