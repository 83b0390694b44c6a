/*
 * Shortens a path to its bare file name when no other path in the set has that name, compared
 * case-insensitively; otherwise the full path is kept so the files can be told apart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class FilePathTransformer : IFilePathTransformer
    {
        public string Transform(IEnumerable<string> allPaths, string path)
        {
            var filename = Path.GetFileName(path);

            if (allPaths.Count(a => string.Equals(Path.GetFileName(a), filename, System.StringComparison.OrdinalIgnoreCase)) <= 1)
                return filename;

            return path;
        }
    }
}
