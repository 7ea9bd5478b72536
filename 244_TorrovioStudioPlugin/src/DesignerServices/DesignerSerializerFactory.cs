/*
 * Rebuilds a design component for an existing workspace file identified by id. Deserialize throws
 * on a null host, an empty id or an id that is not in the workspace index. For files in RASL
 * automation format it first tries the automation loader and returns that component on success.
 * Otherwise it falls back to reading XML content by the host's designer path and deserializing it
 * with the same component creator. When no content is found it logs and returns null rather than
 * throwing. GetComponentCreator is virtual, so tests can substitute the creator.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;

using Torrovio.RaltaRix;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Serialization.Wrappers;

using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
    [Service(typeof(IDesignerSerializerFactory))]
    public class DesignerSerializerFactory : IDesignerSerializerFactory
    {
        private readonly ILogger mLogger;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDesignComponentDeserializer mDesignComponentDeserializer;
        private readonly IAutomationLoader mAutomationLoader;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IDesignComponentContentProvider mContentProvider;
        private readonly IAutomationCapabilitiesService mAutomationCapabilitiesService;
        private readonly IMessageService mMessageService;

        public DesignerSerializerFactory(ILogger logger, IWorkspaceIndexService workspaceIndexService, IDesignComponentDeserializer designComponentDeserializer, IAutomationLoader automationLoader, ITypeResolutionService typeResolutionService, IDesignComponentContentProvider contentProvider, IAutomationCapabilitiesService automationCapabilitiesService, IMessageService messageService)
        {
            this.mLogger = logger;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mDesignComponentDeserializer = designComponentDeserializer;
            this.mAutomationLoader = automationLoader;
            this.mTypeResolutionService = typeResolutionService;
            this.mContentProvider = contentProvider;
            this.mAutomationCapabilitiesService = automationCapabilitiesService;
            this.mMessageService = messageService;
        }

        #region IDesignerSerializerFactoryService

        public IDesignComponent Deserialize(IDesignerLoaderHost host, string id)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The id is non-empty here; a missing index entry is an exception, unlike missing
            // content, which returns null.
            var file = this.mWorkspaceIndexService.GetFileById(id);
            if (file == null)
            {
                throw new ApplicationException($"File {id} not found.");
            }

            // Created once and shared, so the RASL attempt and the XML fallback build components
            // against the same host.
            IComponentCreator componentCreator = this.GetComponentCreator(host);

            if (this.mAutomationCapabilitiesService.IsRaslAutomationFormat(file.Path))
            {
                IDesignComponent raslDesignComponent;
                string raslError;
                if (this.mAutomationLoader.LoadAutomation(id, componentCreator, out raslDesignComponent, out raslError))
                {
                    return raslDesignComponent;
                }

                // A RASL failure without error text falls through to XML silently. With error
                // text, the user is told XML will be used, and loading continues rather than
                // aborting.
                if (!string.IsNullOrEmpty(raslError))
                {
                    this.mMessageService.ShowError(@"There was a problem loading from RASL. XML will be used instead.");
                }
            }
            
            // The XML is found through the designer path service's path, not the path of the index
            // entry used for the format check above.
            var designerPathService = host.GetService<IDesignerPathService>();
            if (!this.mContentProvider.TryGetContentByPath(designerPathService.Path, out string xml))
            {
                // Returning null leaves the failure for the caller to handle; only a log entry
                // records it here.
                this.mLogger.LogError<DesignerSerializerFactory>(StudioLoggerConsts.DESIGNER, $"Unable to load design component Id: {id}.");
                return null;
            }

            return this.mDesignComponentDeserializer.Deserialize(componentCreator, host, xml, id, false);
        }

        /// <summary>
        /// The following method is seam at which we can test the factory class without need to create the 
        /// real component creator. For that reason is protected.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual IComponentCreator GetComponentCreator(IDesignerHost host)
        {
            return new DesignerHostComponentCreator(this.mTypeResolutionService, host);
        }

        #endregion IDesignerSerializerFactoryService
    }
}
