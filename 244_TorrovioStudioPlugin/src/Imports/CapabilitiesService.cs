namespace Torrovio.Studio.Plugin.Imports
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using global::RaltaRix.Design;
    using Torrovio.Core;
    using Torrovio.Core.Shared;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;

    /// <summary>
    /// What the studio can do with a workspace file, read from the designer view that serves its file type
    /// (<see cref="DesignerViewAttribute"/>, through the file support service); a file the workspace index holds as
    /// read-only (inside an asset) cannot be modified, renamed or deleted.
    /// </summary>
    [Service(typeof(ICapabilitiesService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class CapabilitiesService : ICapabilitiesService
    {
        private const string FOLDER_ITEM_NAME = "Folder";

        private readonly IFileSupportService mFileSupportService;
        private readonly IDIProvider mDIProvider;
        private IWorkspaceIndexService mWorkspaceIndexService;

        public CapabilitiesService(IFileSupportService fileSupportService, IDIProvider diProvider)
        {
            mFileSupportService = fileSupportService;
            mDIProvider = diProvider;
        }

        public bool SupportsDesigner(string path) => GetAttribute(path) != null;

        public bool SupportsModification(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            mWorkspaceIndexService ??= mDIProvider.GetInstance<IWorkspaceIndexService>();
            return !mWorkspaceIndexService.IsFileReadOnly(path);
        }

        public bool SupportsRename(string path) => SupportsModification(path);

        public bool SupportsDelete(string path) => SupportsModification(path);

        public bool SupportsDragAndDrop(string path) => (GetAttribute(path)?.DragDropSupport ?? DragDropSupport.DragAndDrop) == DragDropSupport.DragAndDrop;

        public bool SupportsDropOnly(string path) => GetAttribute(path)?.DragDropSupport == DragDropSupport.Drop;

        public bool SupportsTesting(string path) => GetAttribute(path)?.SupportsTesting ?? false;

        public bool SupportsUnitTests(string path) => GetAttribute(path)?.SupportsUnitTests ?? false;

        public bool IsDeployable(string path) => GetAttribute(path)?.SupportsDeployment ?? true;

        public bool IsContainerFile(string path) => GetAttribute(path)?.IsContainer ?? false;

        public bool ContainerBehavesAsFolder(string path) => GetAttribute(path)?.ContainerBehavesAsFolder ?? false;

        public bool ContainerSupportsAssets(string path) => GetAttribute(path)?.ContainerSupportsAssets ?? false;

        public bool SupportsContainerChild(string containerPath, string path)
        {
            return SupportsContainerChild(containerPath, mFileSupportService.GetFileType(path));
        }

        public bool SupportsContainerChildType(string containerPath, string childType)
        {
            return Enum.TryParse(childType, true, out KnownFileType fileType) && SupportsContainerChild(containerPath, fileType);
        }

        public FileInformation GetFileInfo(string path)
        {
            var attribute = GetAttribute(path);
            if (attribute == null || !File.Exists(path))
            {
                return null;
            }

            // a C# code file (a script, a UI connector) holds no component id: its path is its id
            if (attribute.KnownFileType == KnownFileType.Code)
            {
                return new FileInformation(path, path, DesignerType.CSharpCode);
            }

            if (!attribute.XmlDesignerFile)
            {
                return null;
            }

            try
            {
                var id = DesignComponentHelper.GetDesignComponentId(path, mDIProvider, null);
                return ComponentIdentity.IsNullOrEmpty(id) ? null : new FileInformation(path, id.ToString(), DesignerType.Design);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void GetFileTypeInfo(string path, out string validator, out string typeName)
        {
            var attribute = GetAttribute(path);
            validator = attribute?.FileType;
            typeName = GetDescription(attribute?.KnownFileType ?? KnownFileType.Miscellaneous);
        }

        public void GetDirectoryTypeInfo(string path, out string validator, out string typeName)
        {
            validator = null;
            typeName = FOLDER_ITEM_NAME;
        }

        public IEnumerable<string> GetImportExtensions()
        {
            return Enum.GetValues(typeof(KnownFileType)).Cast<KnownFileType>()
                .Select(t => mFileSupportService.TryGetDesignerViewAttribute(t, out var a) ? a : null)
                .Where(a => a != null && a.SupportsImport)
                .Select(a => a.FileType)
                .ToList();
        }

        public string GetAutomationExtension() => mFileSupportService.GetFileTypeExtension(KnownFileType.Automation);

        public string GetEnvironmentExtension() => mFileSupportService.GetFileTypeExtension(KnownFileType.EnvironmentOverrides);

        public string GetSharedDesignerExtension() => mFileSupportService.GetFileTypeExtension(KnownFileType.GlobalContainer);

        public string GetLocalDesignerExtension() => mFileSupportService.GetFileTypeExtension(KnownFileType.AssetGlobalContainer);

        public string GetTestExplorerExtension() => mFileSupportService.GetFileTypeExtension(KnownFileType.TestExplorer);

        private bool SupportsContainerChild(string containerPath, KnownFileType fileType)
        {
            var attribute = GetAttribute(containerPath);
            return attribute != null && attribute.IsContainer && (attribute.ContainerSupportedFileTypes?.Contains(fileType) ?? false);
        }

        private DesignerViewAttribute GetAttribute(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            return mFileSupportService.TryGetDesignerViewAttribute(path, out var attribute) ? attribute : null;
        }

        private static string GetDescription(KnownFileType fileType)
        {
            return typeof(KnownFileType).GetField(fileType.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? fileType.ToString();
        }
    }
}
