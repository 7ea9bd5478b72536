using System;

namespace Torrovio.Studio.Workspace
{
    /// <summary>A change of a file of the workspace directory.</summary>
    public class WorkspaceChangeEventArgs : EventArgs
    {
        public WorkspaceChangeEventArgs(FileChangeType type, string path)
        {
            Type = type;
            Path = path;
        }

        /// <summary>What happened to the file.</summary>
        public FileChangeType Type { get; }

        /// <summary>The full path of the file.</summary>
        public string Path { get; }
    }
}
