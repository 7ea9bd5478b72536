using System;
using System.IO;
using System.Security.Cryptography;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Static helpers of later framework versions that the code calls on framework types
    /// and that .NET Framework 4.8 lacks.
    /// </summary>
    public static class FrameworkExtension
    {
        extension(ArgumentNullException)
        {
            /// <summary>Throws when argument is null.</summary>
            public static void ThrowIfNull(object argument, string paramName = null)
            {
                if (argument == null)
                    throw new ArgumentNullException(paramName);
            }
        }

        extension(ArgumentException)
        {
            /// <summary>Throws when argument is null, empty or white space only.</summary>
            public static void ThrowIfNullOrWhiteSpace(string argument, string paramName = null)
            {
                if (argument == null)
                    throw new ArgumentNullException(paramName);
                if (string.IsNullOrWhiteSpace(argument))
                    throw new ArgumentException("The value cannot be an empty string or composed entirely of whitespace.", paramName);
            }
        }

        extension(Path)
        {
            /// <summary>The path without a trailing directory separator, unless it is a root.</summary>
            public static string TrimEndingDirectorySeparator(string path)
            {
                if (string.IsNullOrEmpty(path))
                    return path;
                char last = path[path.Length - 1];
                if ((last != Path.DirectorySeparatorChar && last != Path.AltDirectorySeparatorChar) ||
                    string.Equals(Path.GetPathRoot(path), path, StringComparison.Ordinal))
                    return path;
                return path.Substring(0, path.Length - 1);
            }
        }

        extension(RandomNumberGenerator)
        {
            /// <summary>A uniformly drawn integer in [fromInclusive, toExclusive).</summary>
            public static int GetInt32(int fromInclusive, int toExclusive)
            {
                if (fromInclusive >= toExclusive)
                    throw new ArgumentException("Range of random number does not contain at least one possibility.");
                uint range = (uint)(toExclusive - fromInclusive);
                uint limit = uint.MaxValue - (uint.MaxValue % range);
                var bytes = new byte[4];
                using (var rng = RandomNumberGenerator.Create())
                {
                    uint sample;
                    do
                    {
                        rng.GetBytes(bytes);
                        sample = BitConverter.ToUInt32(bytes, 0);
                    } while (sample >= limit);
                    return (int)(fromInclusive + sample % range);
                }
            }
        }
    }
}
