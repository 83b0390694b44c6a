/*
 * Declares mapping one path in the context of all paths.
 */
using System.Collections.Generic;

namespace DorroZa.Services
{
    public interface IFilePathTransformer
    {
        string Transform(IEnumerable<string> allPaths, string path);
    }
}
