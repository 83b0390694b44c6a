/*
 * Turns a path into a new Context, so a null path throws.
 */
namespace DorroZa.Cli.Client
{
    public class ContextFactory
        : IContextFactory
    {
        public IContext Create(string path)
        {
            return new Context(path);
        }
    }
}
