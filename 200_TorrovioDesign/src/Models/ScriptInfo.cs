/*
 * Immutable script description. ScriptId and FileName must be non-blank, and whitespace-only
 * values also throw ArgumentNullException. Source and ContainerId are stored as given and may be
 * null. All values are fixed once the constructor returns.
 */
using System;

namespace Torrovio.Design.Models
{
    public class ScriptInfo
    {
        public string ScriptId { get; }

        public string FileName { get; }

        public string Source { get; }

        public string ContainerId { get; }

        public bool AssociatedWithComponent { get; }

        public bool PreCompiled { get; }
        public ScriptInfo(string scriptId, string fileName, string source, string containerId, bool associatedWithComponent, bool preCompiled)
        {
            if (string.IsNullOrWhiteSpace(scriptId))
                throw new ArgumentNullException(nameof(scriptId));

            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));
            ScriptId = scriptId;
            FileName = fileName;
            Source = source;
            ContainerId = containerId;
            AssociatedWithComponent = associatedWithComponent;
            PreCompiled = preCompiled;
        }
    }
}
