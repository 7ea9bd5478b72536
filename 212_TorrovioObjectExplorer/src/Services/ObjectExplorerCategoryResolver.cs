/*
 * Chooses the object explorer category for a component. There are two rule sets: one for WinForm
 * components and one for adapter components. Each has an IComponent overload and a Type overload.
 * The IComponent overloads resolve the type through the component info service and then hand it to
 * the Type overloads, which hold the actual rule. The WinForm rule only checks whether the type
 * derives from Control. The adapter rule first looks at the design component kind and then at the
 * ObjectExplorerControlAttribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.ObjectExplorer.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services;

[Service(typeof(IObjectExplorerCategoryResolver), ServiceType.Standalone, SupportedContainers.Form | SupportedContainers.UserControl)]
public class ObjectExplorerCategoryResolver : IObjectExplorerCategoryResolver
{
    #region Fields
    //Initialized in constructor and never changed
    private readonly IComponentInfoService mComponentInfoService;
    #endregion

    #region Constructor

    public ObjectExplorerCategoryResolver(IComponentInfoService componentInfoService)
    {
        this.mComponentInfoService = componentInfoService;
    }
    #endregion

    #region IObjectExplorerCategoryResolver Implementation

    public CategoryType GetWinFormCategoryType(IComponent component)
    {
        if(component == null)
        {
            throw new ArgumentNullException("component");
        }

        // If the type cannot be resolved, this passes null to the Type overload, which throws
        // ArgumentNullException.
        Type componentType = this.mComponentInfoService.GetComponentType(component);
        return GetWinFormCategoryType(componentType);
    }

    public CategoryType GetWinFormCategoryType(Type componentType)
    {
        if(componentType == null)
        {
            throw new ArgumentNullException("componentType");
        }

        // A type deriving from Control, such as a Button, goes to Controls. A non-visual
        // component, such as a Timer, goes to Locals.
        return typeof(Control).IsAssignableFrom(componentType) ?
            CategoryType.Controls :
            CategoryType.Locals;
    }

    public CategoryType GetAdapterCategoryType(IComponent component)
    {
        if(component == null)
        {
            throw new ArgumentNullException("component");
        }

        Type componentType = this.mComponentInfoService.GetComponentType(component);
        // Unlike the WinForm overload, an unresolved type here is not an error; it falls back to
        // Controls.
        if(componentType == null)
        {
            return CategoryType.Controls;
        }

        // The kind check runs before the attribute check. A ReusableAutomation design component
        // therefore lands in AssetGlobals even if its type is marked as an adapter.
        DesignComponentKind componentKind = mComponentInfoService.GetDesignComponentKind(component.GetDesignComponent());
        if(componentKind == DesignComponentKind.ReusableAutomation)
        {
            return CategoryType.AssetGlobals;
        }

        return GetAdapterCategoryType(componentType);
    }

    public CategoryType GetAdapterCategoryType(Type componentType)
    {
        if(componentType == null)
        {
            throw new ArgumentNullException("componentType");
        }

        // inherit is true, so the attribute can come from a base class.
        ObjectExplorerControlAttribute attribute = componentType.GetCustomAttribute<ObjectExplorerControlAttribute>(true);

        //When we don't have the attribute then it simply defaults to CategoryType.Controls so nothing special there
        //When we have custom attribute then it might not be a Factory and in that case we also default to CategoryType.Controls
        return attribute?.Type != ControlType.Adapter
            ? CategoryType.Controls
            : CategoryType.Factories;
    }
    #endregion
}
