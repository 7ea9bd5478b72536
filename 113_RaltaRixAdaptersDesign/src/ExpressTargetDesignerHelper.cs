using System;
using System.ComponentModel.Design;

using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Swaps an Express target for one built by a translator chosen from the store, and returns the
    /// designer the caller should use from then on.
    /// </summary>
    public static class ExpressTargetDesignerHelper
    {
        /// <summary>
        /// Load a new Express Translator from the store (assuming one is found).  If a translator is found we will replace our
        /// existing target with the translator.
        /// </summary>
        /// <param name="currentDesigner">The existing target designer.  This target is assumed to be an IExpressTarget object.</param>
        /// <returns>Return the current target designer if the Translator cannot be loaded, or return a new target designer for the 
        /// newly created IExpressTarget.</returns>
        public static IInterrogationTargetDesigner LoadExpressTranslatorFromStore(IInterrogationTargetDesigner currentDesigner, IAdapter adapter)
        {
            // Only a TargetDesigner wrapping an IExpressTarget can be swapped. Any other designer
            // is handed back unchanged.
            var expTarget = (currentDesigner as TargetDesigner)?.Target as IExpressTarget;
            if (expTarget == null) return currentDesigner;

            Adapters.ExpressTranslators.IExpressTranslatorEntry possibleNewTranslatorEntry 
                = ExpressTargetDesignerHelper.GetNewTranslatorEntry(currentDesigner as Adapters.TargetDesigner, adapter);
            // Null means no translator entry was chosen, so the existing designer stays.
            if (possibleNewTranslatorEntry == null) return currentDesigner;

            //Get Create, Update, Query Services
            var expTranslatorCreator = adapter?.Site?.GetService<IExpressTranslatorCreator>();
            if (expTranslatorCreator == null) return currentDesigner;
            // The translator is created from the store before the lookup below. The lookup then
            // resolves the new target type from the container, native type name and version.
            expTranslatorCreator.CreateTranslatorFromStore(possibleNewTranslatorEntry);
            var expTranslatorService = adapter?.Site?.GetService<IExpressTranslatorService>();


            // try to find translator
            Type newTargetType;
             if (!expTranslatorService.TryGetTargetType(expTarget.ExpressContainer, expTarget.NativeControlTypeName, expTarget.NativeControlVersion.ToString(), out newTargetType))
            {
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS,
                    $"{nameof(ExpressTargetDesignerHelper)}.{nameof(ExpressTargetDesignerHelper.LoadExpressTranslatorFromStore)}() - Unable to find target type for discovered Express Translator.  Native Type: {possibleNewTranslatorEntry.NativeTypeName}");
                return currentDesigner;
            }

            // From here on, a missing piece throws instead of keeping the current designer.
            var currentTargetContainer = expTarget.TargetContainer as TargetDesignerContainer;
            if (currentTargetContainer == null) throw new ApplicationException("Expected Target's Container to of type: TargetDesignerContainer");

            ITarget newTarget = currentTargetContainer.ReplaceTarget(newTargetType, expTarget);
            if (newTarget == null) throw new ApplicationException("ReplaceTarget() returned null for newTarget.");

            var newExpTarget = newTarget as IExpressTarget;
            if (newExpTarget == null) throw new ApplicationException("newTarget expected to be IExpressTarget");

            // Initialize copies state from the old target first. The native type name and version
            // are set afterwards, so the old values stand even if Initialize changes them.
            newExpTarget.Initialize(expTarget);
            newExpTarget.NativeControlTypeName = expTarget.NativeControlTypeName;
            newExpTarget.NativeControlVersion = expTarget.NativeControlVersion;

            //retrieve the new target designer and apply new designer logic
            var newDesigner = currentTargetContainer.GetDesigner(newTarget);
            if (newDesigner == null) throw new ApplicationException("newTarget has no designer");
            if (!(newDesigner is IInterrogationTargetDesigner)) throw new ApplicationException($"{newDesigner} is not an {nameof(IInterrogationTargetDesigner)}");

            return newDesigner as IInterrogationTargetDesigner;
        }

        private static Adapters.ExpressTranslators.IExpressTranslatorEntry GetNewTranslatorEntry(Adapters.TargetDesigner currentDesigner, IAdapter adapter)
        {
            //Get the Target and make sure it is an IExpressTarget
            var expTarget = currentDesigner?.Target as IExpressTarget;
            if (expTarget == null) return null;

            return ExpressTranslatorSelectionDialog.ChooseTranslator(adapter.Site, expTarget);
        }
    }
}
