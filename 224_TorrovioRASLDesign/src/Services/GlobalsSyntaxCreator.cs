/*
 * Builds a GlobalsSyntax that declares every global component of the container tied to the
 * automator. The container is found through the scoped automation helper or, failing that, the
 * default global container. Its designer is opened if needed before its components are read. Each
 * component becomes a NewSyntax with its type's full name, its name, an Id assignment and then its
 * non-default property assignments from the property syntax helper.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Syntax;
using Torrovio.Studio.Shared;
using global::RaltaRix.Automation;
using global::RaltaRix.Design;

/// <summary>
/// Creates a syntax tree representing all global component declarations
/// for the asset that contains the supplied automation.
/// </summary>
[ServiceAttribute(typeof(IGlobalsSyntaxCreator), ServiceType.Local, SupportedContainers.Automation)]
public class GlobalsSyntaxCreator : IGlobalsSyntaxCreator
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IGlobalContainerHelper mGlobalsHelper;
    private readonly IComponentPropertySyntaxHelper mComponentPropertySyntaxHelper;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

    public GlobalsSyntaxCreator(
        IComponentInfoService componentInfoService,
        IGlobalContainerHelper globalsHelper,
        IComponentPropertySyntaxHelper componentPropertySyntaxHelper,
        IDesignerIndexService designerIndexService,
        IStudioScopedAutomationHelper studioScopedAutomationHelper)
    {
        mComponentInfoService = componentInfoService;
        mGlobalsHelper = globalsHelper;
        mComponentPropertySyntaxHelper = componentPropertySyntaxHelper;
        mDesignerIndexService = designerIndexService;
        mStudioScopedAutomationHelper = studioScopedAutomationHelper;
    }

    public GlobalsSyntax Create(IAutomator automator)
    {
        if (automator == null)
        {
             throw new ArgumentNullException(nameof(automator));
        }

        ComponentIdentity globalContainerId;
        // An empty scoped id falls back to the default global container. A scoped id that maps to
        // no container throws instead.
        string scopedGlobalContainerId = this.mStudioScopedAutomationHelper.GetScopedContainerId(automator.UniqueId.ToString());
        if (string.IsNullOrEmpty(scopedGlobalContainerId))
        {
            globalContainerId = this.mGlobalsHelper.GetGlobalContainerId(true);
        }
        else
        {
            //Ask AIDE Services to locate the Global Container for the current Application/Method context
            globalContainerId = this.mGlobalsHelper.GetGlobalContainerId(new ComponentIdentity(scopedGlobalContainerId));
            if (ComponentIdentity.IsNullOrEmpty(globalContainerId))
            {
                throw new ApplicationException($"Asset Global Container is not found for application method '{automator.UniqueId}' (container '{scopedGlobalContainerId}').");
            }
        }

        // The container's designer is opened, if not already open, before its global components
        // are requested.
        if (!this.mDesignerIndexService.IsDesignerOpen(globalContainerId.ToString()))
        {
            this.mDesignerIndexService.OpenDesigner(globalContainerId.ToString(), false);
        }

        var globalTagComponents = this.mGlobalsHelper.GetGlobalComponents(globalContainerId);

        // Remains null when the container has no global components, so callers receive null
        // instead of an empty syntax.
        GlobalsSyntax globalsSyntax = null;

        foreach (IComponent globalTagComponent in globalTagComponents)
        {
            if (globalsSyntax == null)
            {
                globalsSyntax = new GlobalsSyntax();
            }

            var componentName = mComponentInfoService.GetName(globalTagComponent);
            var componentType = mComponentInfoService.GetComponentType(globalTagComponent);

            // Declares the component as "new <type full name> <component name>" inside the globals
            // body.
            var newSyntax = new NewSyntax(new IdentifierSyntax(componentType.FullName),
                new IdentifierSyntax(componentName));
            globalsSyntax.Body.Add(newSyntax, 1, true);

            globalsSyntax.Body.AddNewLine();
            var globalTagId = mComponentInfoService.GetUniqueId(globalTagComponent);
            // Only the ChildId part of the component's unique id is written, as a string literal.
            var idAssignment = new AssignmentSyntax(new IdentifierSyntax("Id"),
                new StringLiteralSyntax(globalTagId.ChildId.ToString()));
            newSyntax.Body.Add(idAssignment, 1, true);
            idAssignment.AddAfter(new SemiColonToken());

            // Property assignments go into the same NewSyntax after the Id assignment, including
            // the Sensitive flag when it applies.
            this.mComponentPropertySyntaxHelper.CreatePropertyAssignments(newSyntax, globalTagComponent);
        }

        return globalsSyntax;
    }
}
