/*
 * Writes the hostname exactly as given, unquoted, into cfgSysHostname.0. When apply is true,
 * SetterCommand then sends apply through Exec.
 */
using System;

namespace DorroZa.Cli.Fenbeza.Commands
{
	public class SetHostname : SetterCommand
    {
        private readonly string m_hostname;

        public SetHostname(string hostname, bool apply) : base(apply, waitForApplyResponse: true)
        {
            if (hostname == null)
            {
                throw new ArgumentNullException("hostname");
            }

            m_hostname = hostname;
        }

        protected override void DoExecute()
        {
            Exec($"set VELNOTIX-SW6-MIB::cfgSysHostname.0 {m_hostname}");
        }
    }
}
