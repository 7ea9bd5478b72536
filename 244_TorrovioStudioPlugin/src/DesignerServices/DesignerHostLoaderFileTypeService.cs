/*
 * Creates a new, empty Automation design component for a file that is not yet on disk. Initialize
 * only validates its input: it throws unless the provider is non-null and the file type is
 * Automation. Load resolves the Automator type, creates an instance through a component creator
 * bound to the host, and stamps the given id on the component's identity, name and site name. It
 * then ends the host's load as successful. GetComponentCreator is a virtual seam, so a subclass
 * can supply a different creator.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;

using Torrovio.RaltaRix;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Serialization.Wrappers;

using Torrovio.Core;
using Torrovio.Design;
using Torrovio.RaltaRix.Extensions;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
    [Service(typeof(IDesignerHostLoaderFileTypeService))]
    public class DesignerHostLoaderFileTypeService : IDesignerHostLoaderFileTypeService
    {
        #region Fields

        private const string AUTOMATOR = "RaltaRix.Automation.Automator";

        private readonly ILogger mLogger;

        private readonly ITypeResolutionService mTypeResolutionService;

        #endregion

        #region Constructors

        public DesignerHostLoaderFileTypeService(ILogger logger, ITypeResolutionService typeResolutionService)
        {
            this.mLogger = logger;
            this.mTypeResolutionService = typeResolutionService;
        }

        #endregion

        #region Methods

        public void Initialize(IServiceProvider serviceProvider, KnownFileType fileType)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (fileType != KnownFileType.Automation)
            {
                // Currently, we only support RuleForms
                throw new ApplicationException($"{typeof(IDesignerHostLoaderService)} is not supported for file type: {fileType}");
            }
        }

        public bool Load(IDesignerLoaderHost host, string designCompId)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            IComponentCreator componentCreator = this.GetComponentCreator(host);
            // The true argument makes GetType throw if the Automator type cannot be resolved. The
            // null check below therefore only catches a creator result that is null or not an
            // IDesignComponent.
            var component = componentCreator.CreateComponent(this.mTypeResolutionService.GetType(AUTOMATOR, true))
                as IDesignComponent;

            if (component == null)
            {
                this.mLogger.LogError<DesignerHostLoaderFileTypeService>(StudioLoggerConsts.DESIGNER, $"Failed to create design component Id: {designCompId}.");
                // On failure EndLoad is never called, so the host's load is left for the caller to
                // handle.
                return false;
            }

            component.Id = new ComponentIdentity(designCompId);
            component.Name = designCompId;
            component.Site.Name = designCompId;

            // The site name set just above becomes the base class name. The true flag and the
            // empty error list report a load with no errors.
            host.EndLoad(component.Site.Name, true, new ArrayList());

            return true;
        }

        [ExcludeFromCodeCoverage]
        protected virtual IComponentCreator GetComponentCreator(IDesignerHost host)
        {
            return new DesignerHostComponentCreator(this.mTypeResolutionService, host);
        }

        #endregion
    }
}
