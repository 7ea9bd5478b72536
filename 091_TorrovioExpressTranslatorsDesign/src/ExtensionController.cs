/*
 * Decides whether a type extension or a component extension may be created for a component, and
 * passes creation on to the extension creator. Both checks apply the same rules. First, the
 * component's design component must be the very object held as Data by the active designer.
 * Second, that design component's file type must not be TestExplorer. The two Create methods do
 * not run these checks; they only reject null and forward the component. Callers that need the
 * rules must therefore call the matching Can method first.
 */
namespace Torrovio.ExpressTranslators.Design;

using System;
using System.ComponentModel;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

[Service(typeof(IExtensionController), ServiceType.Native)]
public class ExtensionController
    : IExtensionController
{
    private readonly global::RaltaRix.ExpressTranslators.Design.Services.IExtensionCreator mExtensionCreator;
    private readonly Torrovio.Design.Services.IStudioFileSupportService mStudioFileSupportService;
    private readonly Torrovio.Core.ComponentServices.IComponentInfoService mComponentInfoService;
    private readonly Torrovio.Studio.Shared.IDesignerIndexService mDesignerIndexService;

    public ExtensionController(
        global::RaltaRix.ExpressTranslators.Design.Services.IExtensionCreator extensionCreator,
        Torrovio.Design.Services.IStudioFileSupportService studioFileSupportService,
        Torrovio.Core.ComponentServices.IComponentInfoService componentInfoService,
        Torrovio.Studio.Shared.IDesignerIndexService designerIndexService)
    {
        this.mExtensionCreator = extensionCreator;
        this.mStudioFileSupportService = studioFileSupportService;
        this.mComponentInfoService = componentInfoService;
        this.mDesignerIndexService = designerIndexService;
    }

    public bool CanCreateTypeExtension(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        // The design component is looked up fresh on every call, so the answer follows whichever
        // designer is active at that moment.
        global::RaltaRix.Design.IDesignComponent designComponent = this.mComponentInfoService.GetDesignComponent(component);
        Torrovio.Core.Shared.FileInformation designer = this.mDesignerIndexService.GetActiveDesigner();
        // This compares references, not values, so an equal but separate object still fails. No
        // design component or no active designer also returns false.
        if (designComponent == null || designer == null || !object.ReferenceEquals(designer.Data, designComponent))
        {
            return false;
        }

        if (this.mStudioFileSupportService.GetFileType(designComponent) == Torrovio.Core.KnownFileType.TestExplorer)
        {
            // don't allow for tests
            return false;
        }

        return true;
    }

    public bool CanCreateComponentExtension(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        // These are the same rules as CanCreateTypeExtension, repeated; change both together or
        // the two menu checks will disagree.
        global::RaltaRix.Design.IDesignComponent designComponent = this.mComponentInfoService.GetDesignComponent(component);
        Torrovio.Core.Shared.FileInformation designer = this.mDesignerIndexService.GetActiveDesigner();
        if (designComponent == null || designer == null || !object.ReferenceEquals(designer.Data, designComponent))
        {
            return false;
        }

        if (this.mStudioFileSupportService.GetFileType(designComponent) == Torrovio.Core.KnownFileType.TestExplorer)
        {
            // don't allow for tests
            return false;
        }

        return true;
    }

    public void CreateTypeExtension(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        // A type extension goes to CreateComponentTypeExtension, while CreateComponentExtension
        // below calls the creator's method of the same name.
        this.mExtensionCreator.CreateComponentTypeExtension(component);
    }

    public void CreateComponentExtension(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        this.mExtensionCreator.CreateComponentExtension(component);
    }
}
