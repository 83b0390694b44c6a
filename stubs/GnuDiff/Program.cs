// Stand-in for GNU diff's diff.exe (GNU diffutils, which no served package ships), placed by the build at
// "GNU diff/diff.exe" in the program's output for DorroZa.ApplicationServices.Differ. Only what Differ passes:
// `diff -u OLD NEW` prints a unified diff (3 lines of context) made by DiffPlex's UnidiffRenderer; exit code as GNU
// diff's: 0 same, 1 different, 2 trouble.
using System;
using System.IO;
using DiffPlex;
using DiffPlex.Renderer;

namespace GnuDiff
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3 || args[0] != "-u")
            {
                Console.Error.WriteLine("usage: diff -u OLD NEW");
                return 2;
            }
            try
            {
                // Lines joined without a last line break, so no empty line follows the last one.
                string oldText = string.Join("\n", File.ReadAllLines(args[1])), newText = string.Join("\n", File.ReadAllLines(args[2]));
                if (oldText == newText)
                    return 0;
                var lines = Differ.Instance.CreateCustomDiffs(oldText, newText, false, text => text.Length == 0 ? new string[0] : text.Split('\n'));
                Console.Out.Write(new UnidiffRenderer(null, 3).Generate(lines, args[1], args[2]));
                return 1;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("diff: " + e.Message);
                return 2;
            }
        }
    }
}
