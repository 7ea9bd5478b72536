using System.Collections.Generic;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// What the studio can do with a workspace file, by its type: open it in a designer, rename, delete, drag
    /// it, hold children in it, test or deploy it; and the extensions of the file types.
    /// </summary>
    public interface ICapabilitiesService
    {
        bool SupportsDesigner(string path);

        bool SupportsModification(string path);

        bool SupportsRename(string path);

        bool SupportsDelete(string path);

        bool SupportsDragAndDrop(string path);

        bool SupportsDropOnly(string path);

        bool SupportsTesting(string path);

        bool SupportsUnitTests(string path);

        bool IsDeployable(string path);

        bool IsContainerFile(string path);

        bool ContainerBehavesAsFolder(string path);

        bool ContainerSupportsAssets(string path);

        bool SupportsContainerChild(string containerPath, string path);

        bool SupportsContainerChildType(string containerPath, string childType);

        /// <summary>
        /// The file information read from the file at the path, or null where it cannot be read.
        /// </summary>
        FileInformation GetFileInfo(string path);

        void GetFileTypeInfo(string path, out string validator, out string typeName);

        void GetDirectoryTypeInfo(string path, out string validator, out string typeName);

        IEnumerable<string> GetImportExtensions();

        string GetAutomationExtension();

        string GetEnvironmentExtension();

        string GetSharedDesignerExtension();

        string GetLocalDesignerExtension();

        string GetTestExplorerExtension();
    }
}
