/*
 * Writes a workspace file's in-memory content to storage. The file is looked up in the workspace
 * index, and its Data is turned into text according to its designer type. Design files go through
 * the legacy serializer, XML files are saved as the string they already hold, and any other type
 * is skipped without error.
 */
namespace Torrovio.Studio.Plugin.Imports
{
    using Torrovio.Core.Shared;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using global::RaltaRix.Design;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;
    using System;

    [Service(typeof(IContentSerializer), ServiceType.Composite, SupportedContainers.WinForms | SupportedContainers.Web | SupportedContainers.Designer)]
    public class ContentSerializer : IContentSerializer
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IPersistenceService mPersistenceService;
        private readonly ILegacyContentSerializer mLegacyContentSerializer;

        public ContentSerializer(IWorkspaceIndexService workspaceIndexService, IPersistenceService persistenceService, ILegacyContentSerializer legacyContentSerializer)
        {
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mPersistenceService = persistenceService;
            this.mLegacyContentSerializer = legacyContentSerializer;
        }

        public void SerializeContent(string uri)
        {
            // A missing index entry throws rather than being ignored, so callers must pass a uri
            // the index knows.
            var fileInformation = this.mWorkspaceIndexService.GetFile(uri);
            if (fileInformation == null)
            {
                throw new ApplicationException("Failed to retrieve file information: " + uri);
            }

            string contentText;
            switch (fileInformation.Type)
            {
                case DesignerType.Design:
                    // The as-cast gives null both for absent data and for data of another type, so
                    // either case throws below.
                    var designComponent = fileInformation.Data as IDesignComponent;
                    if (designComponent == null)
                    {
                        throw new ApplicationException("Design component is not available for " + fileInformation.Id + " Id: " + fileInformation.Path);
                    }

                    contentText = this.mLegacyContentSerializer.Serialize(designComponent);
                    break;
                case DesignerType.Xml:
                    if (!(fileInformation.Data is string))
                    {
                        throw new ApplicationException("Unexpected contents for " + fileInformation.Id + " Id: " + fileInformation.Path);
                    }

                    contentText = fileInformation.Data as string;
                    break;
                // Types other than Design and Xml return here, so storage is not touched.
                default:
                    return;
            }

            // Saves under the Path from the index entry, not under the uri used for the lookup.
            this.mPersistenceService.Save(fileInformation.Path, contentText);
        }
    }
}
