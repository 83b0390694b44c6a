/*
 * Defines the context a CLI session reports as its position in the command tree, identified only
 * by a Path string, together with a factory that builds such a context from a path.
 */
namespace DorroZa.Cli.Client
{
    /// <summary>
    /// OS root and subcommand contexts have the Path property to allow for context-aware
    /// commands e.g. show, exit and end.
    /// This has become increasingly necessary for Flash operating system tasks.
    /// E.g., One may enter flash copy --> copy context, then enter exit, which
    /// inspects the subcommand's context returning to flash context, etc.
    /// Similarly, one may enter flash copy --> copy context, and enter end,
    /// yielding the root context after digging deeper in the command tree.
    /// 
    /// The Path property does not serve to affect command availability in the
    /// subcommand tree i.e., the root context exposes commands of subcontexts.
    /// </summary>
    public interface IContext
    {
        string Path { get; }
    }

    /// <summary>
    /// Simple contract to support bindings to traffic analysis.
    /// </summary>
    public interface IContextFactory
    {
        /// <summary>
        /// The path is the only input, so a created context carries nothing beyond that string.
        /// </summary>
        IContext Create(string path);
    }
}
