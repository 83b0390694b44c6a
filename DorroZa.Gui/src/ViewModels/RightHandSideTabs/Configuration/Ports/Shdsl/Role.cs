/*
 * Defines the two SHDSL port roles, CO and CPE, as shared instances behind a private constructor.
 * Equality and hashing use the name, and Available yields the roles in the order CO, then CPE.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class Role
    {
        public static IEnumerable<Role> Available
        {
            get
            {
                yield return Role.Co;
                yield return Role.Cpe;
            }
        }

        public static Role Co { get; } = new Role("CO");

        public static Role Cpe { get; } = new Role("CPE");

        private Role(string name)
        {
            m_name = name;
        }

        public override string ToString()
        {
            return m_name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return m_name == ((Role) obj).m_name;
        }

        public override int GetHashCode()
        {
            return m_name.GetHashCode();
        }

        private readonly string m_name;
    }
}
