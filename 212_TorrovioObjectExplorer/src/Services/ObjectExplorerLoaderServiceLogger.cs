/*
 * Decides whether an error raised for a component should be logged, returning false for components
 * that have no site, are a TypeProxy or an IPlaceholder, or whose site reports an undo or a paste
 * transaction in progress. Otherwise it returns true. The checks run in a fixed order: the
 * null-site check comes before the two GetService lookups, which read component.Site.
 */
using System;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services
{
    /// <summary>
    /// Logger service for the Object Explorer Loader Service.
    /// </summary>
    [Service(typeof(IObjectExplorerLoaderServiceLogger), ServiceType = ServiceType.Substitutable, SupportedContainers = SupportedContainers.DesignSurface | SupportedContainers.Studio)]
    public class ObjectExplorerLoaderServiceLogger : IObjectExplorerLoaderServiceLogger
    {
        /// <summary>
        /// Determines whether the error should be logged.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>
        /// True if the error should be logged.
        /// </returns>
        public bool ShouldLogError(IComponent component)
        {
            // error handling
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // This must stay ahead of the GetService calls below, since they dereference
            // component.Site.
            if (component.Site == null)
            {
                return false;
            }

            if (component is TypeProxy)
            {
                // we don't care about show panic errors for unsupported or broken contents
                return false;
            }

            if (component is IPlaceholder)
            {
                // we don't care about show panic errors for placeholders
                return false;
            }

            var undoService = component.Site.GetService<IUndoEngineService>();
            // The property pattern is false when the service is null, so a site without an undo
            // engine does not block logging.
            if (undoService is { UndoInProgress: true })
            {
                // do the right thing when the undo service is performing work
                return false;
            }

            var copyPasteService = component.Site.GetService<ICopyPasteSerialization>();
            // A missing copy-paste service also counts as no paste in progress.
            if (copyPasteService is { PasteTransactionInProgress: true })
            {
                // if we are in the middle of a paste operation then we should not show errors
                return false;
            }

            // Only a sited, real component outside undo and paste work reaches this point.
            return true;
        }
    }
}
