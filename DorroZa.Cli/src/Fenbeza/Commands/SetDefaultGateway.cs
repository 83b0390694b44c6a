using System;
using System.Net;

namespace DorroZa.Cli.Fenbeza.Commands
{
    public class SetDefaultGateway : SetterCommand
    {
        private readonly IPAddress m_defaultGateway;

        public SetDefaultGateway(IPAddress defaultGateway, bool apply) : base(apply, waitForApplyResponse: true)
        {
            if (defaultGateway == null)
            {
                throw new ArgumentNullException("defaultGateway");
            }

            m_defaultGateway = defaultGateway;
        }

        protected override void DoExecute()
        {
            Exec($"set VELNOTIX-SW6-MIB::cfgRouteDefGateway.0 {m_defaultGateway}");
        }
    }
}
