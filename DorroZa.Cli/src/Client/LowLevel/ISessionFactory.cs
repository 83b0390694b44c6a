/*
 * Produces low-level ISession instances; Create takes no arguments at all.
 */
namespace DorroZa.Cli.Client.LowLevel
{
    public interface ISessionFactory
    {
        ISession Create();
    }
}
