/*
 * Holds one flag, which the TaldeVik interpreter passes on when creating sessions.
 */
namespace DorroZa.Cli
{
  public class Configuration : IConfiguration
  {
    public bool EmitCliTrafficToLog { get; set; }
  }
}
