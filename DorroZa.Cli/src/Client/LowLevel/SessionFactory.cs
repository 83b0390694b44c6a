/*
 * Returns a new Session on every Create call; it is not connected until Connect is called.
 */
namespace DorroZa.Cli.Client.LowLevel
{
    public class SessionFactory : ISessionFactory
    {
        public ISession Create()
        {
            return new Session();
        }
    }
}
