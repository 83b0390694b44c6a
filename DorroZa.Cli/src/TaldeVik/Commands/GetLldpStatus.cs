/*
 * Reports whether LLDP is enabled from the first line of "show lldp" in /config, starting and
 * ending at the root context.
 */
using System.Linq;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class GetLldpStatus : Command<bool>
    {
        public override bool Execute()
        {
            ContextMustBe("/");
            try
            {
                GoToContext("/config");
                // First throws on empty output, and the prefix check ignores case.
                return Exec("show lldp").First().StartsWith("Enabled", System.StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                while (Session.CurrentContext.Path != "/") AbortContext(ignoreEndContext: false);
            }
        }
    }
}
