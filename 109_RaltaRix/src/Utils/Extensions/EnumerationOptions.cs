using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// The options of later framework versions for enumerating files (System.IO.EnumerationOptions),
    /// which .NET Framework 4.8 lacks: whether to go into sub directories and whether to skip the
    /// directories the user may not read instead of failing.
    /// </summary>
    public class EnumerationOptions
    {
        /// <summary>Whether the sub directories are searched too.</summary>
        public bool RecurseSubdirectories { get; set; }

        /// <summary>Whether directories that cannot be read are skipped instead of throwing.</summary>
        public bool IgnoreInaccessible { get; set; } = true;
    }

    /// <summary>
    /// <see cref="Directory"/> enumeration with <see cref="EnumerationOptions"/>.
    /// </summary>
    public static class DirectoryEnumerationExtension
    {
        extension(Directory)
        {
            /// <summary>The files in path matching searchPattern, as the options say.</summary>
            public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, EnumerationOptions enumerationOptions)
            {
                var pending = new Stack<string>();
                pending.Push(path);
                while (pending.Count > 0)
                {
                    string directory = pending.Pop();
                    string[] files;
                    string[] subDirectories;
                    try
                    {
                        files = Directory.GetFiles(directory, searchPattern);
                        subDirectories = enumerationOptions.RecurseSubdirectories ? Directory.GetDirectories(directory) : new string[0];
                    }
                    catch (Exception e) when (enumerationOptions.IgnoreInaccessible && (e is UnauthorizedAccessException || e is SecurityException || (e is IOException && !(e is DirectoryNotFoundException && directory == path))))
                    {
                        continue;
                    }

                    foreach (string file in files)
                        yield return file;
                    for (int i = subDirectories.Length - 1; i >= 0; i--)
                        pending.Push(subDirectories[i]);
                }
            }
        }
    }
}
