/*
 * Chooses which loader service a designer uses. When the designer path service reports no path,
 * the document is a new file: the file-type loader service is initialized for the designer's file
 * type and returned. Otherwise the IDesignerHostLoaderService resolved from the same provider is
 * returned.
 */
using System;

using Torrovio.RaltaRix;

using Torrovio.Design.Services;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
    [Service(typeof(IDesignerHostLoaderFactory))]
    public class DesignerHostLoaderFactory : IDesignerHostLoaderFactory
    {
        public IDesignerHostLoaderService CreateDesignerHostLoaderService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            var designerPathService = serviceProvider.GetService<IDesignerPathService>();
            // A null or empty path takes this branch. Initialize throws for any file type other
            // than Automation, so a new file of another type fails here instead of producing a
            // loader.
            if (string.IsNullOrEmpty(designerPathService.Path))
            {
                // nothing on disk -- new file
                var designerHostLoaderFileTypeService = serviceProvider.GetService<IDesignerHostLoaderFileTypeService>();
                designerHostLoaderFileTypeService.Initialize(serviceProvider, designerPathService.FileType);
                return designerHostLoaderFileTypeService;
            }

            return serviceProvider.GetService<IDesignerHostLoaderService>(false);
        }
    }
}
