/*
 * Adds or strips one trailing platform directory separator. An empty path gains just the
 * separator. Stripping removes only one, so a path ending in two separators keeps one.
 */
using System.IO;

namespace Torrovio.Studio.Shared.Extensions
{
    public static class PathExtensions
    {
        public static string AddDirectorySeparator(this string path)
        {
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                path = path + Path.DirectorySeparatorChar;
            }

            return path;
        }

        public static string RemoveDirectorySeparator(this string path)
        {
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                path = path[..^1];
            }

            return path;
        }
    }
}
