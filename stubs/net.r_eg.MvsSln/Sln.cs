// Stands in for MvsSln.dll (net.r_eg.MvsSln): reads the project entries of a Visual Studio .sln file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using net.r_eg.MvsSln.Core;

namespace net.r_eg.MvsSln
{
    [Flags]
    public enum SlnItems
    {
        None = 0,
        Projects = 1,
        SolutionConfPlatforms = 2,
        ProjectConfPlatforms = 4,
        Env = 8 | Projects,
        All = Projects | SolutionConfPlatforms | ProjectConfPlatforms | Env,
    }

    /// <summary>A parsed solution file.</summary>
    public sealed class Sln : IDisposable
    {
        private static readonly Regex ProjectLine = new Regex(
            @"^Project\(""(?<type>\{[^}]+\})""\)\s*=\s*""(?<name>[^""]*)""\s*,\s*""(?<path>[^""]*)""\s*,\s*""(?<guid>\{[^}]+\})""",
            RegexOptions.Compiled);

        private const string SolutionFolderType = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";

        public Sln(string file, SlnItems type)
        {
            var solutionDir = Path.GetDirectoryName(Path.GetFullPath(file));
            var items = new List<ProjectItem>();
            foreach (var line in File.ReadAllLines(file))
            {
                var m = ProjectLine.Match(line.Trim());
                if (!m.Success || string.Equals(m.Groups["type"].Value, SolutionFolderType, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var relative = m.Groups["path"].Value.Replace('\\', Path.DirectorySeparatorChar);
                items.Add(new ProjectItem
                {
                    pGuid = m.Groups["guid"].Value,
                    pType = m.Groups["type"].Value,
                    name = m.Groups["name"].Value,
                    path = relative,
                    fullPath = Path.GetFullPath(Path.Combine(solutionDir, relative)),
                });
            }
            Result = new SlnResult { SolutionDir = solutionDir, ProjectItems = items };
        }

        public ISlnResult Result { get; }

        public void Dispose() { }
    }
}

namespace net.r_eg.MvsSln.Core
{
    public interface ISlnResult
    {
        string SolutionDir { get; }
        IEnumerable<ProjectItem> ProjectItems { get; }
    }

    internal sealed class SlnResult : ISlnResult
    {
        public string SolutionDir { get; set; }
        public IEnumerable<ProjectItem> ProjectItems { get; set; }
    }

    /// <summary>A project entry of a solution.</summary>
    public struct ProjectItem
    {
        public string pGuid;
        public string pType;
        public string name;
        public string path;
        public string fullPath;
    }
}
