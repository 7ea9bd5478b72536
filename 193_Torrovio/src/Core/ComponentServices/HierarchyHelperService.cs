/*
 * Answers component-tree questions for the designer, runtime and studio: children, parent, the
 * lists holding child controls, clone context ids and visibility. Most calls check their argument
 * and then pass it to the static HierarchyHelper. GetChildren and GetAllChildren also run the
 * result through AddComponentsToControlList. For a design component with no control-list property,
 * that helper adds the components of its site's container as children. The control-list methods
 * look up properties marked with ControlListAttribute and return the IList behind them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
  [Service(typeof(IHierarchyHelperService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
  public class HierarchyHelperService : IHierarchyHelperService
  {
    #region Public Member Functions

    public string GetMemberDisplayName(MemberInfo memberInfo)
    {
      if (memberInfo == null)
      {
        throw new ArgumentNullException(nameof(memberInfo));
      }

      return HierarchyHelper.GetMemberDisplayName(memberInfo);
    }

    [ExcludeFromCodeCoverage]

    public bool CanCreateObject(
      ToolboxItem toolboxItem,
      IDesignerHost designerHost,
      out IComponent existingComponent,
      out string cannotCreateReason)
    {
      if (toolboxItem == null)
      {
        throw new ArgumentNullException(nameof(toolboxItem));
      }

      if (designerHost == null)
      {
        throw new ArgumentNullException(nameof(designerHost));
      }

      return HierarchyHelper.CanCreateObject(toolboxItem, designerHost, out existingComponent, out cannotCreateReason);
    }

    public IEnumerable<IComponent> GetChildren(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      var children = HierarchyHelper.GetChildren(component);

      // For design components, merges in the sibling components of the container.
      return AddComponentsToControlList(component, children);
    }

    public IEnumerable<IComponent> GetAllChildren(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      var allChildren = HierarchyHelper.GetAllChildren(component);

      return AddComponentsToControlList(component, allChildren);
    }

    public IEnumerable<IComponent> GetComponents(IDesignComponent designComponent)
    {
      if (designComponent == null)
      {
        throw new ArgumentNullException(nameof(designComponent));
      }

      if (designComponent.Site == null)
      {
        throw new ApplicationException("Design component is not sited.");
      }

      if (designComponent.Site.Container == null)
      {
        throw new ApplicationException("Design component's site does not have a container.");
      }

      // Returns every component in the container, the design component included. The cast is lazy
      // and runs when the caller enumerates.
      return designComponent.Site.Container.Components.Cast<IComponent>();
    }

    public IComponent GetParent(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      bool _;
      // Only the parent is returned. The second output of the helper is discarded.
      return HierarchyHelper.GetParent(component, out _);
    }

    public bool CanShow(IComponent component, ShowType type)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      switch (type)
      {
        case ShowType.ObjectExplorer:
          // The object explorer decision is left to the helper.
          return HierarchyHelper.ShowInObjectExplorer(component);
        case ShowType.PropertyViewer:
          {
            var pv = component.GetType().GetCustomAttribute<PropertyViewerAttribute>();
            // A type with no PropertyViewerAttribute is shown. Only an attribute with Show set to
            // false hides it.
            return pv == null || pv.Show;
          }
        default:
          // ShowType values other than the two handled here are rejected.
          throw new ArgumentException($"Invalid {nameof(ShowType)} value {type}");
      }
    }

    public IEnumerable<IComponent> GetControlList(IComponent component, string propertyName)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      if (string.IsNullOrEmpty(propertyName))
      {
        throw new ArgumentNullException(nameof(propertyName));
      }

      var controlListProp = HierarchyHelper.GetControlListProp(component);

      // We have to make an additional check because getting the controls from a control
      // is expensive so we want to make sure it's the right list
      if (!(component is Control) && (controlListProp == null || controlListProp.Name != propertyName))
      {
        // A component that is not a Control returns null unless its control-list property has
        // exactly the requested name. For example, asking for "Items" returns null when the
        // property is named "Controls".
        return null;
      }

      var controls = controlListProp.GetValue(component) as System.Collections.IList;
      // A value that is not an IList gives null. Elements are cast to IComponent lazily, as the
      // caller enumerates.
      return controls?.Cast<IComponent>();
    }

    public System.Collections.IList GetHierarchyControlList(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      // Special case for Control
      if (component is Control control)
      {
        // Controls are answered from their Controls collection directly, without any attribute
        // lookup.
        return control.Controls;
      }

      // Filters by ControlListAttribute first. Among those properties, only the first one that
      // TypeDescriptor returns with IsHierarchy set is used. Null means no such property.
      var props = TypeDescriptor.GetProperties(component, new Attribute[] { new ControlListAttribute() });

      foreach (PropertyDescriptor descriptor in props)
      {
        var cl = descriptor.Attributes[typeof(ControlListAttribute)] as ControlListAttribute;
        if (cl != null)
        {
          if (cl.IsHierarchy)
          {
            return descriptor.GetValue(component) as System.Collections.IList;
          }
        }
      }

      return null;
    }

    public IEnumerable<System.Collections.IList> GetNonHierarchyControlLists(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      var ilists = new List<System.Collections.IList>();
      // Gathers every non-null IList whose ControlListAttribute has IsHierarchy false, in property
      // order. If there are none, the list is empty, not null.
      var props = TypeDescriptor.GetProperties(component, new Attribute[] { new ControlListAttribute(false) });

      foreach (PropertyDescriptor descriptor in props)
      {
        var cl = descriptor.Attributes[typeof(ControlListAttribute)] as ControlListAttribute;
        if (cl != null)
        {
          if (!cl.IsHierarchy)
          {
            var val = descriptor.GetValue(component) as System.Collections.IList;
            if (val != null)
            {
              ilists.Add(val);
            }
          }
        }
      }

      return ilists;
    }

    public bool IsCloneableRoot(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      return HierarchyHelper.IsCloneableRoot(component);
    }

    public ComponentIdentity GetCloneContextId(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      return HierarchyHelper.GetCloneContextId(component);
    }

    public IEnumerable<ComponentIdentity> GetParentCloneContextIds(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      return HierarchyHelper.GetParentCloneContextIds(component);
    }

    public IEnumerable<ComponentIdentity> GetCloneContextIds(IComponent component)
    {
      if (component == null)
      {
        throw new ArgumentNullException(nameof(component));
      }

      // Build clone context list
      var idList = new List<ComponentIdentity>();
      // The component's own id comes first, then its parents' ids in the order the helper returns
      // them. For example, an empty own id with parent ids A and B gives A, B.
      idList.Add(HierarchyHelper.GetCloneContextId(component));
      idList.AddRange(HierarchyHelper.GetParentCloneContextIds(component));

      // Return relevant clone context ids
      return idList.Where(id => !ComponentIdentity.IsNullOrEmpty(id)).ToArray();
    }
    #endregion

    #region Private Helper Methods

    /// <summary>
    /// Returns the list unchanged unless the component is an IDesignComponent with no control-list
    /// property and a container that holds components. In that case it builds a new list, so the
    /// list passed in is never changed.
    /// </summary>
    private IEnumerable<IComponent> AddComponentsToControlList(IComponent component, IEnumerable<IComponent> components)
    {
      var design = component as IDesignComponent;

      if (design == null)
      {
        return components;
      }

      if (!HasControlList(component))
      {
        var siblingComponents = component.Site?.Container?.Components;

        if (siblingComponents != null && siblingComponents.Count > 0)
        {
          var newContains = new List<IComponent>(components);

          foreach (IComponent sibling in siblingComponents)
          {
            if (sibling != component)
            {
              // A sibling counts as hidden if it is a HiddenTypeProxy or a ComponentTypeInfo whose
              // FundamentalType is HiddenTypeProxy. Hidden siblings are removed even when the
              // child list already held them.
              var isHidden = sibling is HiddenTypeProxy || (sibling as ComponentTypeInfo)?.FundamentalType == typeof(HiddenTypeProxy);

              if (isHidden)
              {
                if (newContains.Contains(sibling))
                {
                  newContains.Remove(sibling);
                }

                continue;
              }

              if (newContains.Contains(sibling))
              {
                continue;
              }

              // Controls, and type infos describing a Control type, are never added. A
              // ComponentTypeInfo for a type that is not a Control still is.
              if (sibling is Control || sibling is ComponentTypeInfo)
              {
                var typeInfo = sibling as ComponentTypeInfo;
                if (typeInfo == null || typeof(Control).IsAssignableFrom(typeInfo.Type))
                {
                  continue;
                }
              }

              newContains.Add(sibling);
            }
          }

          return newContains;
        }
      }

      return components;
    }

    private bool HasControlList(IComponent comp)
    {
      // For a ComponentTypeInfo, the type it describes is examined instead of the wrapper's own
      // type.
      var compType = comp is ComponentTypeInfo typeInfo ? typeInfo.Type : comp.GetType();

      // Only the Control type itself matches here. Subclasses fall through to the attribute scan.
      if (compType == typeof(Control))
      {
        return true;
      }

      // Any public instance property carrying ControlListAttribute is enough, whatever its
      // IsHierarchy value.
      var props = compType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
      foreach (var prop in props)
      {
        if (prop.GetCustomAttribute<ControlListAttribute>() != null)
        {
          return true;
        }
      }

      return false;
    }

    #endregion
  }
}
