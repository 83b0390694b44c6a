/*
 * Reports whether the current user's DNS domain, read from the USERDNSDOMAIN environment variable,
 * matches one of a fixed list of domain names, ignoring case. When the variable is unset, its null
 * value matches no entry, so the result is false.
 */
using System;
using System.Linq;

namespace DorroZa.Gui.CrashDump
{
  public class WindowsDomainService : IWindowsDomainService
  {
    private static readonly string[] s_velnotixDomains =
    {
      "intranet.corpnet.example",
      "office-se.example",
      "office-uk.corp.example",
      "intra-corp.example",
      "corp-local.example",
      "corp.example"
    };

    public bool IsUserLoggedOnVelnotixDomain
    {
      get
      {
        // http://stackoverflow.com/questions/9227319/get-process-owners-domain
        // https://msdn.microsoft.com/en-us/library/system.environment(v=vs.110).aspx
        string userDomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
        return s_velnotixDomains.Any(d => string.Equals(d, userDomainName, StringComparison.OrdinalIgnoreCase));
      }
    }
  }
}
