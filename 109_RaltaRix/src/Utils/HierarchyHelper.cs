/*
 * Static helpers that walk a design-time component hierarchy. They resolve a component's parent
 * and its child list, the design component and project that own it, and the clone context built
 * from cloneable roots along the parent chain. GetParent is the central step: IsDescendant,
 * GetDesignComponentForInstance, IsCloneable and the clone-context methods all climb by calling it
 * over and over, while GetChildren and GetAllChildren descend through GetControlList. Both
 * directions try WinForms Control and ToolStripItem relationships first, then attribute-marked
 * properties, then the component's site container. The remaining members read type attributes to
 * build member descriptions, display names, Object Explorer visibility and singleton checks for
 * toolbox items. The only shared state is a read-only attribute filter array.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Solution;
using RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Extensions;
using Torrovio;
using Torrovio.RaltaRix;
using Torrovio.Exceptions;
using RaltaRix.Utils.Extensions;
using RaltaRix.Reflection;

namespace RaltaRix.Utils;

    public static class HierarchyHelper
    {
        #region static fields
        /// <summary>
        /// Filter handed to TypeDescriptor.GetProperties so that only properties carrying
        /// HierarchyParentAttribute.Yes come back. It is built once and reused by every GetParent
        /// call.
        /// </summary>
        private static Attribute[] mHierarchyAttribute = new Attribute[] { HierarchyParentAttribute.Yes };
        #endregion

        /// <summary>
        /// Get All children from Control list and call this method recursively for every children
        /// untill all the children and their subchildren are returned
        /// </summary>
        /// <param name="component"></param>
        /// <param name="compList"></param>
        private static void GetAllChildren(IComponent component, ArrayList compList)
        {
            // The walk is depth-first and pre-order: each child is added before any of its own
            // descendants. There is no visited set, so the walk ends only because the lists from
            // GetControlList form a tree.
            foreach (IComponent child in GetControlList(component))
            {
                // A child without a site is skipped together with its whole subtree. The public
                // GetChildren, by contrast, keeps unsited children.
                if (child.Site != null)
                {
                    compList.Add(child);
                    // A child whose type, or a base type, has IgnoreChildComponent set to true is
                    // still added to the list, but its own children are not walked.
                    IgnoreChildComponentAttribute attrib = child.GetType().GetCustomAttribute<IgnoreChildComponentAttribute>(true);
                    if (attrib == null || !attrib.IgnoreChildComponent)
                    {
                        GetAllChildren(child, compList);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the ISolutionService to get the <see cref="IProject"/> that the given <paramref name="designComponent"/> is
        /// within.
        /// </summary>
        /// <param name="designComponent">The <see cref="IDesignComponent"/> for which to obtain the <see cref="IProject"/>
        /// .</param>
        /// <returns>The <see cref="IProject"/> to which the <paramref name="designComponent"/> belongs.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="designComponent"/> is null.</exception>
        /// <exception cref="System.ApplicationException">Thrown if the projects datastore is unavailable, the ISolutionService can't be obtained
        /// from the sited service container or if the project can't be resolved from the project data store.</exception>
        public static IProject GetProjectForDesignComponent(IDesignComponent designComponent)
        {
            if (designComponent == null) { throw new ArgumentNullException("designComponent"); }
            // The solution service is found through the site, so an unsited design component fails
            // here with a message rather than later with a null reference.
            if (designComponent.Site == null) { throw new System.ApplicationException("DesignComponent is not sited"); }
            ISolutionService solutionService = designComponent.Site.GetService(typeof(ISolutionService)) as ISolutionService;
            if (solutionService == null) { throw new System.ApplicationException("SolutionService is not available.  This method can only be used at design time."); }
            // The solution item is looked up by the design component's Id, not by the instance, so
            // any instance that carries the same Id resolves to the same project.
            IDesignComponentSolutionItem di = solutionService.GetItemForDesignComponentId(designComponent.Id);
            if (di == null) { throw new System.ApplicationException("Could not resolve DesignComponentSolutionItem for design component ID: " + designComponent.Id); }
            return di.Project;
        }
        /// <summary>
        /// Uses the ISolutionService to get the <see cref="IProject"/> that the given <paramref name="component"/> is within.
        /// </summary>
        /// <param name="component">The <see cref="IComponent"/> for which to resolve the <see cref="IProject"/>. The <see
        ///  cref="IComponent"/> should be a nested component within a <see cref="IDesignComponent"/> container or a single <see
        ///  cref="IDesignComponent"/>.</param>
        /// <returns>The <see cref="IProject"/> to which the <paramref name="component"/> belongs.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="component"/> is null.</exception>
        /// <exception cref="System.ApplicationException">If the projects datastore is unavailable, the ISolutionService can't be obtained
        /// from the sited service container or if the project can't be resolved from the project data store.</exception>
        public static IProject GetProjectForComponent(IComponent component)
        {
            if (component == null) { throw new ArgumentNullException("component"); }
            // Climbs the hierarchy until it finds an IDesignComponent. A null result means nothing
            // in the chain, including the site container fallbacks, produced one.
            IDesignComponent dc = HierarchyHelper.GetDesignComponentForInstance(component);
            if (dc == null) { throw new System.ApplicationException("Unable to resolve DesignComponent."); }
            return HierarchyHelper.GetProjectForDesignComponent(dc);
        }

        /// <summary>
        /// Returns the parent component (container component) for the given component, or null if there is no container
        /// component for the given component.
        /// </summary>
        /// <param name="component">The component for which parent component will be returned.</param>
        /// <returns>The parent component (container component) for the given component, or null if there is no container
        /// component for the given component.</returns>
        /// <example>
        /// Typically, the parent component for a design component will be the designer host's RootComponent.  For non-
        /// visual components on a form, the parent component is the form.  For control components on a Windows form or
        /// web user control, the parent component may be either the correct visual control or the form or user control.
        /// This method does not work with drill-down controls.
        /// </example>
        public static IComponent GetParent(System.ComponentModel.IComponent component)
        {
            bool ignore;
            // The defaultedToDC flag is discarded, so callers of this overload can't tell a real
            // parent from the container fallback.
            return GetParent(component, out ignore);
        }

        /// <summary>
        /// Returns the parent component (container component) for the given component, or null if there is no container
        /// component for the given component.
        /// </summary>
        /// <param name="component">The component for which parent component will be returned.</param>
        /// <param name="defaultedToDC">Flag indicates that no direct parent was found and this function has defaulted to
        /// returning the nearest design component parent.  A return of 'true' us usually undesirable for display or
        /// UI purposes.</param>
        /// <returns>The parent component (container component) for the given component, or null if there is no container
        /// component for the given component.</returns>
        /// <example>
        /// Typically, the parent component for a design component will be the designer host's RootComponent.  For non-
        /// visual components on a form, the parent component is the form.  For control components on a Windows form or
        /// web user control, the parent component may be either the correct visual control or the form or user control.
        /// This method does not work with drill-down controls.
        /// </example>
        public static IComponent GetParent(System.ComponentModel.IComponent component, out bool defaultedToDC)
        {
            // The flag starts false and is set to true only on the container fallback path below.
            // The early returns therefore always report false.
            defaultedToDC = false;
            if (component == null)
            {
                return null;
            }

            IComponent parent = null;

            // A tool strip item resolves from its own ownership. OwnerItem, such as the menu item
            // whose drop-down holds it, takes precedence over the owning ToolStrip. The result
            // returns at once and skips the attribute lookup, the container fallback and the
            // design component rule at the end, so it can be null if the item has neither owner.
            if (component is ToolStripItem)
            {
                ToolStripItem tool = (ToolStripItem)component;
                if (tool.OwnerItem != null)
                {
                    return tool.OwnerItem;
                }
                else
                {
                    return tool.Owner;
                }
            }
            // For a control the WinForms parent is tried first. A top-level control, or one not
            // yet added to a parent, falls through to the attribute lookup.
            if (component is Control)
            {
                parent = ((Control)component).Parent;
            }

            if (parent == null)
            {
                // Get all the HierarchyParentAttributes.
                // There should only be one hierarchy parent per component instance.
                // This method may be called before components are fully sited which is expected
                // for this API and property implementors should accomodate that.
                // The HierarchyParentAttribute property may return null if the component is not
                // sited or if the property otherwise cannot be resolved until later.  For instance,
                // data bound properties may be initially set with empty values.
                PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(component, mHierarchyAttribute);
                // More than one hierarchy-parent property on the same component is treated as a
                // definition error and throws instead of picking one.
                if (descriptors.Count > 1)
                {
                    throw new BaseApplicationException(string.Format("{0} has more than one HierarchyParentAttribute", component.Site.Name));
                }
                if (descriptors.Count == 1)
                {
                    PropertyDescriptor descriptor = descriptors[0];
                    // The marked property may hold the parent component itself or a
                    // ComponentIdentity. An identity is resolved through the site's
                    // IComponentIndexService. Any other value, null included, leaves parent null
                    // and moves on to the fallback.
                    object val = descriptor.GetValue(component);
                    if (val is IComponent)
                    {
                        parent = (IComponent)val;
                    }
                    else if (val is ComponentIdentity && component.Site != null)
                    {
                        IComponentIndexService index = ((IServiceProvider)component.Site).GetService<IComponentIndexService>(false);
                        // If no index service can be obtained, the identity can't be resolved and
                        // the parent stays null instead of throwing.
                        parent = (index != null) ? index.GetInstance((ComponentIdentity)val) : null;
                    }
                }
                // A parent found through the attribute is returned right away. Unlike a Control
                // parent, it is not subject to the design-component rule at the end of the method.
                if (parent != null)
                {
                    return parent;
                }
            }
            // Reached when neither the Control parent nor the attribute produced anything. The
            // site's container supplies a default parent.
            if (parent == null)     // Otherwise, try to find a suitable default
            {
                // A design component never takes the container fallback. For one, parent stays
                // null here, so a design component with no explicit parent ends up with no parent
                // at all.
                if (!(component is IDesignComponent) && component.Site != null)
                {
                    // A container that is an IDesignComponentContainer yields its owning design
                    // component. Failing that, a designer host yields its root component. For
                    // example, a non-visual component on a form with no hierarchy property gets
                    // the form's root component and the flag set to true.
                    if (component.Site.Container is IDesignComponentContainer)
                    {
                        parent = ((IDesignComponentContainer)component.Site.Container).DesignComponent;
                    }
                    else if (component.Site.Container is IDesignerHost)
                    {
                        parent = ((IDesignerHost)component.Site.Container).RootComponent;
                    }
                }
                // The flag is set even when no fallback applied and parent is still null, so true
                // means that the direct lookups failed, not that a design component was found.
                defaultedToDC = true;
            }

            // Default hierarchies MUST return a DC for objects to serialize
            // Defaulting to a non DC component will cause it removed from the serialization entirely
            if (component is IDesignComponent && !(parent is IDesignComponent))
            {
                // For example, a design component hosted as a child Control of a plain panel is
                // reported here as having no parent.
                parent = null;
            }

            return parent;
        }

        /// <summary>
        /// Returns all component contained by this component, or a zero-length array if this component does not contain
        /// any other components.
        /// </summary>
        /// <param name="component">The component for which child components will be returned.</param>
        /// <returns>All components contained by this component, or a zero-length array if this component does not contain
        /// any other components.</returns>
        public static System.Collections.IList GetControlList(System.ComponentModel.IComponent component)
        {
            // The default overload returns every child, whether or not its type is public.
            return HierarchyHelper.GetControlList(component, false);
        }

        /// <summary>
        /// Returns all component contained by this component, or a zero-length array if this component does not contain
        /// any other components.
        /// </summary>
        /// <param name="component">The component for which child components will be returned.</param>
        /// <param name="publicOnly">true to
        /// return only the public child controls (if the list contains control instances); otherwise, false. This
        /// parameter is ignored if this component does not contain controls.</param>
        /// <returns>All components contained by this component, or a zero-length array if this component does not contain
        /// any other components.</returns>
        public static System.Collections.IList GetControlList(System.ComponentModel.IComponent component, bool publicOnly)
        {
            // For a ComponentTypeInfo the children are its own Children entries whose
            // FundamentalType is assignable to IComponent. A new list is built each time, and
            // publicOnly has no effect on this path.
            if (component is ComponentTypeInfo cti)
            {
                return cti.Children.Where(t => typeof(IComponent).IsAssignableFrom(t.FundamentalType)).ToList();
            }
            IList controlCollection = null;
            if (component is Control)
            {
                // When publicOnly is false this is the control's own Controls collection, not a
                // copy, so a caller that adds or removes items changes the control.
                controlCollection = ((Control)component).Controls;
                if (publicOnly && controlCollection.Count > 0)
                {
                    ArrayList publicControlsOnly = new ArrayList(controlCollection.Count);
                    foreach (Control childControl in controlCollection)
                    {
                        // Type.IsPublic is false for nested types, even nested public ones, so
                        // controls of nested types are left out of the public-only list.
                        if (childControl.GetType().UnderlyingSystemType.IsPublic)
                        {
                            publicControlsOnly.Add(childControl);
                        }
                    }
                    controlCollection = null;
                    return publicControlsOnly;
                }
            }
            // For a Control, controlCollection is already set, so only non-control components get
            // here and search for a ControlListAttribute property.
            if (controlCollection == null)
            {
                // See if there is a ControlList attribute property
                PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(component, new Attribute[] { new ControlListAttribute() });
                foreach (PropertyDescriptor descriptor in descriptors)
                {
                    ControlListAttribute controlList = descriptor.Attributes[typeof(ControlListAttribute)] as ControlListAttribute;
                    // The first property whose attribute has IsHierarchy set wins. If its value is
                    // not an IList, the collection stays null and the design-component fallback
                    // below still applies.
                    if (controlList != null && controlList.IsHierarchy)
                    {
                        controlCollection = descriptor.GetValue(component) as IList;
                        break;
                    }
                }
            }
            if (controlCollection == null && component is IDesignComponent)
            {
                // An unsited design component, or one whose site has no container, gets the empty
                // array further down.
                ComponentCollection components = component.Site?.Container?.Components;
                if (components != null)
                {
                    // Default to all other components in the container
                    // This is usually only for non-visual DCs
                    controlCollection = new IComponent[components.Count - 1];
                    int j = 0;
                    for (int i = 0; i < components.Count; i++)
                    {
                        IComponent c = components[i];
                        if (c != component)
                        {
                            controlCollection[j] = c;
                            j++;
                        }
                    }
                }
            }
            if (controlCollection == null)
            {
                // Callers always get a list they can enumerate. This array is zero-length and
                // fixed-size, so it can't be added to.
                controlCollection = new IComponent[0];
            }
            return controlCollection;
        }

        /// <summary>
        /// Returns a flag indicating whether or not GetControlList will return child controls for the supplied
        /// component.
        /// </summary>
        /// <param name="comp">The component to test.</param>
        /// <returns>Whether the supplied component has a control list.</returns>
        public static bool HasControlList(System.ComponentModel.IComponent comp)
        {
            // The full child list is built just to count it. For a design component this means
            // copying the whole container.
            return HierarchyHelper.GetControlList(comp).Count > 0;
        }

        /// <summary>
        /// Returns the PropertyDescriptor for the ControlList property of the supplied component.
        /// </summary>
        /// <param name="comp">The component for which to return the ControlList property descriptor..</param>
        /// <returns>The ComponentList PropertyDescriptor or null if there isn't one for the supplied component.</returns>
        public static PropertyDescriptor GetControlListProp(System.ComponentModel.IComponent comp)
        {
            // A control always reports the standard Controls property. Other components use the
            // same attribute search as GetControlList but have no container fallback, so a design
            // component can have children here and still get a null descriptor.
            if (comp is Control)
            {
                return TypeDescriptor.GetProperties(comp)["Controls"];
            }

            PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(comp, new Attribute[] { new ControlListAttribute() });
            foreach (PropertyDescriptor descriptor in descriptors)
            {
                ControlListAttribute controlList = descriptor.Attributes[typeof(ControlListAttribute)] as ControlListAttribute;
                if (controlList != null && controlList.IsHierarchy)
                {
                    return descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all components contained by this component, or a zero-length array if this component does not contain
        /// any other components.
        /// </summary>
        /// <param name="component">The component for which children will be resolved.</param>
        /// <returns>All components contained by this component, or a zero-length array if this component does not contain
        /// any other components.</returns>
        public static IComponent[] GetChildren(System.ComponentModel.IComponent component)
        {
            ArrayList comps = new ArrayList();
            // The IgnoreChildComponent check is made on the parent passed in. If it is set, the
            // result is empty even though GetControlList would return children.
            IgnoreChildComponentAttribute attrib = component.GetType().GetCustomAttribute<IgnoreChildComponentAttribute>(true);
            if (attrib == null || !attrib.IgnoreChildComponent)
            {
                // Unlike GetAllChildren, unsited children are included here.
                foreach (IComponent comp in GetControlList(component))
                {
                    comps.Add(comp);
                }
            }
            // ToArray with an element type builds a real IComponent[] rather than object[], which
            // is what makes the cast valid.
            return (IComponent[])comps.ToArray(typeof(IComponent));
        }

        /// <summary>
        /// Returns all components contained by this component and all their subchildren, or a zero-length array 
        /// if this component does not contain any other children.
        /// </summary>
        /// <param name="component">The component for which all children will be resolved.</param>
        /// <returns>All components contained by this component and all their subchildren, or a zero-length array if this component does not contain
        /// any other components.</returns>
        public static IComponent[] GetAllChildren(System.ComponentModel.IComponent component)
        {
            ArrayList comps = new ArrayList();
            IgnoreChildComponentAttribute attrib = component.GetType().GetCustomAttribute<IgnoreChildComponentAttribute>(true);
            // The root's own ignore flag is checked here. The private overload checks the flag on
            // each child it visits, so an ignored node appears in the result while its subtree
            // does not.
            if (attrib == null || !attrib.IgnoreChildComponent)
            {
                GetAllChildren(component, comps);
            }
            return (IComponent[])comps.ToArray(typeof(IComponent));
        }

        /// <summary>
        /// Returns the <see cref="IDesignComponent"/> for a given instance by walking the hierarchy of parent components
        /// until an instance is found which implements IDesignComponent or is sited by a site that implements
        /// <see cref="IDesignComponentContainer"/>.  If no instance of <see cref="IDesignComponent"/> can be found, this
        /// method will return null.
        /// </summary>
        /// <param name="instance">The instance for which the DesignComponent is returned.</param>
        /// <returns>Returns the associated DesignComponent for the supplied instance</returns>
        public static IDesignComponent GetDesignComponentForInstance(IComponent instance)
        {
            if (instance == null)
            {
                return null;
            }
            // A design component is its own design component, so no walk takes place.
            if (instance is IDesignComponent)
            {
                return (IDesignComponent)instance;
            }
            else
            {
                IDesignComponent dc = null;
                // A cloned instance's site records the design component it was cloned for, and
                // that record is taken without looking at the hierarchy.
                if (instance.Site is ClonedInstanceSite)
                {
                    return ((ClonedInstanceSite)instance.Site).DesignComponent;
                }
                else
                {
                    if (instance.Site != null)
                    {
                        // A site container identifies the owning design component directly: a
                        // design component container gives its DesignComponent, and a designer
                        // host gives its root component.
                        if (instance.Site.Container is IDesignComponentContainer)
                        {
                            return ((IDesignComponentContainer)instance.Site.Container).DesignComponent;
                        } 
                        else if (instance.Site.Container is IDesignerHost)
                        {
                            return (IDesignComponent)((IDesignerHost)instance.Site.Container).RootComponent;
                        }
                    }
                }
                // Used for unsited instances and for containers of other kinds. It climbs
                // GetParent one level at a time, so GetParent's own container fallback can still
                // produce the design component from a sited ancestor.
                while (true)
                {
                    IComponent parent = GetParent(instance);
                    if (parent != null)
                    {
                        if (parent is IDesignComponent)
                        {
                            dc = (IDesignComponent)parent;
                        }
                        instance = parent;
                    }
                    else
                    {
                        break;
                    }
                    // The loop ends at the first design component found. If the chain runs out
                    // first, dc stays null.
                    if (dc != null)
                    {
                        break;
                    }
                }
                return dc;
            }
        }

        /// <summary>
        /// Determines if this component supports cloning.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static bool IsCloneable(IComponent component)
        {
            if (component == null)
            {
                return false;
            }
            // A component is cloneable if it is a cloneable root itself or if any ancestor reached
            // through GetParent is one.
            if (IsCloneableRoot(component))
            {
                return true;
            }
            for (IComponent parent = GetParent(component); parent != null; parent = GetParent(parent))
            {
                if (IsCloneableRoot(parent))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Determines if this component is a root object and supports cloning.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static bool IsCloneableRoot(IComponent component)
        {
            try
            {
                // For an IKeyProvider instance, its UseKeys value alone decides. A remoting
                // failure while reading it is counted as cloneable, not as an error.
                IKeyProvider keyProvider = component as IKeyProvider;
                if (keyProvider != null)
                {
                    return keyProvider.UseKeys;
                }
            }
            catch (Torrovio.Ipc.RemotingException)
            {
                return true;
            }
            // For a ComponentTypeInfo the described type must implement IKeyProvider. After that
            // the "UseKeysOrQuery" metadata takes precedence, and "UseKeys" is consulted only when
            // it is absent. A missing "UseKeys" counts as false.
            if (component is ComponentTypeInfo)
            {
                Type type = Reflector.GetTypeFromInstance(component, true);
                if (!typeof(IKeyProvider).IsAssignableFrom(type))
                {
                    return false;
                }
                object val = ((ComponentTypeInfo)component).GetExtendedMetaData("UseKeysOrQuery");
                if (val != null)
                {
                    // The stored metadata value is unboxed as the UseKeysOrQuery enum, and only
                    // the UseKeys member counts as cloneable.
                    return (UseKeysOrQuery)val == UseKeysOrQuery.UseKeys;
                }
                val = ((ComponentTypeInfo)component).GetExtendedMetaData("UseKeys");
                return (val != null && (bool)val);
            }
            return false;
        }

        /// <summary>
        /// Returns all the IDs for cloneable instances up the hierarchy.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static ComponentIdentity[] GetParentCloneContextIds(IComponent component)
        {
            if (component == null)
            {
                return new ComponentIdentity[0];
            }
            ArrayList ids = new ArrayList();
            // Despite its name, this flag records whether the nearest cloneable root has been
            // passed yet. That root is skipped, and only roots further up are collected.
            bool firstParent = false;
            // The walk starts at the component itself, not at its parent. For a chain C (root) → P
            // (not root) → G (root) → H (root) the result is [id of G, id of H]. If only P were a
            // root, the result would be empty.
            for (IComponent parent = component; parent != null; parent = GetParent(parent))
            {
                if (IsCloneableRoot(parent))
                {
                    if (firstParent)
                    {
                        ids.Add(GetCloneContextId(parent));
                    }
                    else
                    { 
                        firstParent = true;
                    }
                }
            }
            return (ComponentIdentity[])ids.ToArray(typeof(ComponentIdentity));
        }
        /// <summary>
        /// Returns all the IDs that are a part of the clone context list.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static ComponentIdentity[] GetCloneContextIdList(IComponent component)
        {
            if (component == null)
            {
                return new ComponentIdentity[0];
            }
            // A component with no cloneable root anywhere in its chain has no clone context and
            // gets an empty array.
            if (!IsCloneable(component))
            {
                return new ComponentIdentity[0];
            }
            ArrayList ids = new ArrayList();
            // The list starts with the nearest root's id from GetCloneContextId.
            // GetParentCloneContextIds skips that same nearest root, so no id appears twice and
            // the list runs from innermost to outermost.
            ids.Add(GetCloneContextId(component));
            foreach (ComponentIdentity id in GetParentCloneContextIds(component))
            {
                ids.Add(id);
            }
            return (ComponentIdentity[])ids.ToArray(typeof(ComponentIdentity));
        }
        /// <summary>
        /// Returns the context identity of a component.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static ComponentIdentity GetCloneContextId(IComponent component)
        {
            if (component == null)
            {
                // ComponentIdentity.Empty is the no-context result, both for null and for a chain
                // with no cloneable root.
                return ComponentIdentity.Empty;
            }
            if (IsCloneableRoot(component))
            {
                return ClonedInstanceSite.GetUniqueId(component);
            }
            // This repeats the climb in IsCloneable but returns the unique id of the first
            // cloneable root it meets, so the nearest root defines the context.
            for (IComponent parent = GetParent(component); parent != null; parent = GetParent(parent))
            {
                if (IsCloneableRoot(parent))
                {
                    return ClonedInstanceSite.GetUniqueId(parent);
                }
            }
            return ComponentIdentity.Empty;
        }

        /// <summary>
        /// Indicates whether a component is the child of another component.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool IsDescendant(IComponent parent, IComponent child)
        {
            // The climb starts at the child's parent, so a component is never its own descendant.
            // The comparison is by reference. A null child returns false because GetParent(null)
            // is null.
            for (IComponent childParent = HierarchyHelper.GetParent(child); childParent != null; childParent = HierarchyHelper.GetParent(childParent))
            {
                if (parent == childParent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether a component is a clone (<see cref="ClonedInstanceSite">ClonedInstanceSite</see>.
        /// </summary>
        /// <param name="component">The <see cref="IComponent">instance</see> for which to determine if it is a clone.</param>
        /// <returns>true if <see cref="IComponent.Site">component's Site</see> is an instance of <see cref="ClonedInstanceSite">ClonedInstanceSite</see>, otherwise false.</returns>
        /// <remarks>This method <b>does not</b> check any other parts in the hierarchy for being a clone.  It only checks
        /// if its own <see cref="IComponent.Site">Site</see> is an instance of <see cref="ClonedInstanceSite">ClonedInstanceSite</see>.
        /// </remarks>
        public static bool IsClone(IComponent component)
        {
            if (component.Site is ClonedInstanceSite)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns all the  ProvidesKeyAttribute instances defined for a type.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static ProvidesKeyAttribute[] GetProvidesKeyAttributes(IComponent component)
        {
            Type type = Reflector.GetTypeFromInstance(component, false);
            return HierarchyHelper.GetProvidesKeyAttributes(type);
        }
        /// <summary>
        /// Returns all the  ProvidesKeyAttribute instances defined for a type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ProvidesKeyAttribute[] GetProvidesKeyAttributes(Type type)
        {
            // Works in two passes. The first collects the names of UnProvidesKey attributes. The
            // second keeps each ProvidesKey whose name was not collected. For example,
            // ProvidesKey("A"), ProvidesKey("B") and UnProvidesKey("A") yield only B.
            ArrayList list = new ArrayList();
            ArrayList names = new ArrayList();
            ArrayList skipNames = new ArrayList();
            // Inherited attributes are included where their usage allows, so an UnProvidesKey on a
            // derived type can hide a ProvidesKey declared on a base type.
            foreach (object attrib in type.GetCustomAttributes(true))
            {
                UnProvidesKeyAttribute unProvides = attrib as UnProvidesKeyAttribute;
                if (unProvides != null)
                {
                    // Do not allow multiple uses of the same name -- if the developer specifies the same name more than
                    // once they probably had a code bug and wanted multiple distinct names.
                    if (skipNames.Contains(unProvides.Name))
                    {
                        throw new System.ApplicationException(string.Format("Type: {0} has multiple ProvidesKey attributes of the same name: {1}", type.FullName, unProvides.Name));
                    }
                    else
                    {
                        skipNames.Add(unProvides.Name);
                    }
                }
            }
            foreach (object attrib in type.GetCustomAttributes(true))
            {
                ProvidesKeyAttribute provides = attrib as ProvidesKeyAttribute;
                // A suppressed name is never added to names, so an UnProvidesKey hides every
                // ProvidesKey with that name without tripping the duplicate check below.
                if (provides != null && !skipNames.Contains(provides.Name))
                {
                    // Do not allow multiple uses of the same name -- if the developer specifies the same name more than
                    // once they probably had a code bug and wanted multiple distinct names.
                    if (names.Contains(provides.Name))
                    {
                        throw new System.ApplicationException(string.Format("Type: {0} has multiple ProvidesKey attributes of the same name: {1}", type.FullName, provides.Name));
                    }
                    else
                    {
                        list.Add(provides);
                        names.Add(provides.Name);
                    }
                }
            }
            return (ProvidesKeyAttribute[])list.ToArray(typeof(ProvidesKeyAttribute));
        }
        /// <summary>
        /// Returns the specified ProvidesKeyAttribute instances defined for a component.
        /// </summary>
        public static ProvidesKeyAttribute GetProvidesKeyAttribute(IComponent component, string keyName)
        {
            Type type = Reflector.GetTypeFromInstance(component, false);
            return HierarchyHelper.GetProvidesKeyAttribute(type, keyName);
        }
        /// <summary>
        /// Returns the specified ProvidesKeyAttribute instances defined for a type.
        /// </summary>
        public static ProvidesKeyAttribute GetProvidesKeyAttribute(Type type, string keyName)
        {
            ProvidesKeyAttribute theAttribute = null;
            foreach (ProvidesKeyAttribute attrib in GetProvidesKeyAttributes(type))
            {
                // Names are compared with ordinal, case-sensitive string equality. The result is
                // null when no attribute has the name, including when it was suppressed by
                // UnProvidesKey.
                if (attrib.Name == keyName)
                {
                    theAttribute = attrib;
                    break;
                }
            }
            return theAttribute;
        }
        public static Attribute GetSingleAttribute(Type type, Type attributeType, bool inherit)
        {
            if (type == null) { throw new System.ArgumentNullException("type"); }
            if (attributeType == null) { throw new System.ArgumentNullException("attributeType"); }
            System.Attribute attribute = null;
            // Only the first attribute returned is taken. When several are present, which one that
            // is follows reflection's ordering, which is not specified.
            foreach (object attrib in type.GetCustomAttributes(attributeType, inherit))
            {
                attribute = attrib as Attribute;
                break;
            }
            return attribute;
        }
        /// <summary>
        /// Returns the Description or verbal stuff for a member
        /// </summary>
        /// <param name="memberInfo">The reflection object for the type member.</param>
        /// <returns>A string description of the member.</returns>
        public static string GetMemberDescription(MemberInfo memberInfo)
        {
            if (memberInfo == null) { throw new ArgumentNullException("memberInfo"); }
            StringBuilder text = new StringBuilder();
            // A method renders as a parenthesised parameter list followed by " : " and the return
            // type. A method without parameters shows "(<no parameters>)" in place of the list.
            if (memberInfo is MethodInfo)
            {
                MethodInfo methodInfo = (MethodInfo)memberInfo;
                ParameterInfo[] parameters = methodInfo.GetParameters();
                if (parameters.Length == 0)
                {
                    text.Append("(<no parameters>)");
                }
                else
                {
                    text.Append("(");
                    bool first = true;
                    foreach (ParameterInfo parameterInfo in parameters)
                    {
                        // Sometimes length = 1 and contains a blank ParameterInfo
                        if (parameterInfo.ParameterType == null || parameterInfo.IsRetval)
                        {
                            continue;
                        }
                        if (!first)
                        {
                            text.Append(", ");
                        }
                        else
                        {
                            first = false;
                        }
                        // An out parameter's type is also by-ref, so out is tested first and such
                        // a parameter is labelled "out" only, never "ref".
                        if (parameterInfo.IsOut)
                        {
                            text.Append("out ");
                        }
                        else if (parameterInfo.ParameterType.IsByRef)
                        {
                            text.Append("ref ");
                        }
                        text.Append(HierarchyHelper.GetTypeInfo(parameterInfo.ParameterType));
                        text.Append(" ");
                        text.Append(parameterInfo.Name);
                        // Optional parameters keep their place in the list and are marked with a
                        // trailing "(Optional)".
                        if (parameterInfo.IsOptional)
                        {
                            text.Append(" (Optional)");
                        }
                    }
                    text.Append(")");
                }
                // And the ResturnType
                text.Append(" : " + GetTypeInfo(methodInfo.ReturnType));
            }
            else if (memberInfo is PropertyInfo)
            {
                PropertyInfo propertyInfo = (PropertyInfo)memberInfo;
                // Only an indexer gets a bracketed list of its index parameter types, which use
                // the raw Type.Name rather than GetTypeInfo. A property without a public getter
                // shows no list even if it is indexed.
                MethodInfo getMethod = propertyInfo.GetGetMethod();
                if (getMethod != null)
                {
                    // See if it is an indexer
                    ParameterInfo[] parameters = getMethod.GetParameters();
                    if (parameters != null && parameters.Length > 0)
                    {
                        text.Append("[ ");
                        for (int index = 0; index < parameters.Length; index++)
                        {
                            text.Append(parameters[index].ParameterType.Name);
                            if (index < (parameters.Length - 1))
                            {
                                text.Append(" , ");
                            }
                        }
                        text.Append(" ]");
                    }
                }
                // And the PropertyType
                text.Append(" : " + GetTypeInfo(propertyInfo.PropertyType));
            }
            else if (!(memberInfo is EventInfo))
            {
                throw new System.Exception(string.Format("Unable to process {0} member.", memberInfo));
            }
            // The description is read with inherit set to false. It goes after a blank line when
            // there is signature text, and on its own otherwise, as for an event.
            DescriptionAttribute description = memberInfo.GetCustomAttribute(typeof(DescriptionAttribute), false) as DescriptionAttribute;
            if (description != null && !string.IsNullOrEmpty(description.Description))
            {
                if (text.Length > 0)
                {
                    text.Append("\r\n\r\n");
                }
                text.Append(description.Description);
            }
            return text.ToString();
        }

        /// <summary>
        /// Produces the short display name used in member descriptions, after mapping the type
        /// through TypeHelper.GetReferencedType.
        /// </summary>
        private static string GetTypeInfo(Type type)
        {
            Type fundamentalType = RaltaRix.Utils.TypeHelper.GetReferencedType(type);
            if (!fundamentalType.IsGenericType)
            {
                return fundamentalType.Name;
            }
            // Resolve the generic type name and generic type parameters
            // Understand that this is very primitive and will not be able to resolve dynamic generic types (computed wide or runtime).
            string s = fundamentalType.Name.Substring(0, fundamentalType.Name.Length - 2) + "<";
            Type[] types = fundamentalType.GetGenericArguments();
            for (int i = 0; i < types.Length; i++)
            {
                Type subtype = types[i];
                s += RaltaRix.Utils.TypeHelper.GetReferencedType(subtype).Name;
                if (i < types.Length - 1)
                {
                    s += ",";
                }
            }
            s += ">";
            return s;
        }

        /// <summary>
        /// Determines if a component should be hidden in ObjectExplorer.
        /// </summary>
        /// <param name="component">The component to query.</param>
        /// <returns>true, if the component should be shown; otherwise, false.</returns>
        public static bool ShowInObjectExplorer(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            bool showComponent = true;
            Type type;
            // A ComponentTypeInfo is judged by the type it carries, not by its own runtime type.
            if (component is ComponentTypeInfo)
            {
                type = ((ComponentTypeInfo)component).Type;
            }
            else
            {
                type = component.GetType();
            }
            if (GetSingleAttribute(type, typeof(ObjectExplorerAttribute), true) is ObjectExplorerAttribute oeAttrib)
            {
                // With no ObjectExplorerAttribute on the type or its bases, the component is
                // shown.
                showComponent = oeAttrib.Show;
            }
            return showComponent;
        }

        ///<summary>
        ///Indicates whether or not a control should be removed with another control using the RemoveWithLastIn collection behavior.
        ///</summary>
        ///<param name="type">The type of the selected object.</param>
        ///<returns>True to remove with last, false to only remove this instance.</returns>
        public static bool RemoveWithLastBlock(Type type)
        {
            bool removeWith = false;
            // With no RemoveWithBlockAttribute, only the instance itself is removed. A null type
            // throws ArgumentNullException from GetSingleAttribute.
            if (GetSingleAttribute(type, typeof(RemoveWithBlockAttribute), true) is RemoveWithBlockAttribute rwbAttrib)
            {
                removeWith = rwbAttrib.Remove;
            }
            return removeWith;
        }

        /// <summary>
        /// Returns the DisplayName for a member.  This is almost always the same as its member name.  However, for componet contained in DCs,
        /// such as Input Parameters, it will return an AliasName in its place.
        /// </summary>
        /// <param name="memberInfo"></param>
        /// <returns></returns>
        public static string GetMemberDisplayName(this MemberInfo memberInfo)
        {
            if (memberInfo == null) { throw new ArgumentNullException("memberInfo"); }
            // An alias from MemberAliasAttribute is returned as it is, even if empty. An alias
            // from IMutableMember is used only when it is non-empty, and otherwise the plain
            // member name is used.
            if (memberInfo.GetCustomAttribute(typeof(MemberAliasAttribute)) is MemberAliasAttribute aliasAttrib)
            {
                return aliasAttrib.AliasName;
            }
            else if (memberInfo is IMutableMember mm && !string.IsNullOrEmpty(mm.AliasName))
            {
                return mm.AliasName;
            }
            return memberInfo.Name;
        }
        /// <summary>
        /// Resolves the display name for a component.  If the instance is a ComponentTypeInfo this
        /// will be contact the IComponentTypeInfo.Name property and return that value.  If it is
        /// an IDesignComponent it will return the Site.Name instead.  If it is neither of these two
        /// object types it will return the GetType().Name.
        /// </summary>
        /// <param name="component">The component from which to obtain the display name.</param>
        public static string GetDisplayName(IComponent component)
        {
            string name;
            // For a ComponentTypeInfo the chosen name is returned with no fallback, even if it is
            // null.
            if (component is ComponentTypeInfo)
            {
                ComponentTypeInfo cti = (ComponentTypeInfo)component;
                if (cti.UseAlias)
                {
                    name = cti.AliasName;
                }
                else
                {
                    name = cti.Name;
                }
            }
            else if (component is IComponentAlias && ((IComponentAlias)component).UseAlias)
            {
                name = ((IComponentAlias)component).AliasName;
                // Only a null alias triggers the fallback, first to the site name and then to the
                // full type name. An empty alias string is returned unchanged.
                if (name == null)
                {
                    if (component.Site != null)
                    {
                        name = component.Site.Name;
                    }
                    else
                    {
                        name = component.GetType().ToString();
                    }
                }
            }
            else if (component.Site != null)
            {
                name = component.Site.Name;
            }
            else
            {
                // An unsited component with no alias falls back to Type.ToString(), which includes
                // the namespace, unlike the short Type.Name used elsewhere in this class.
                name = component.GetType().ToString();
            }
            return name;
        }

        /// <summary>
        /// Checks to see if the item that the ToolboxItem corresponds to is a singleton
        /// component and if so, indicates whether or not an instance has already been
        /// created in this application.
        /// </summary>
        /// <param name="toolboxItem">The <see cref="ToolboxItem"/> to test.</param>
        /// <param name="designerHost">The <see cref="IDesignerHost"/> in which the ToolboxItem will
        /// be dropped.</param>
        /// <param name="existingComponent">An <see cref="IComponent"/> instance that is an existing instance of the
        /// Singleton type.  This value will only be populated if this method returns false.</param>
        /// <param name="cannotCreateReason">A <see cref="String"/> indicating the reason why
        /// this item can or cannot be dropped in its current state.</param>
        /// <returns>True if the object can be created (instantiated) in the given designer host.</returns>
        /// <exception cref="ArgumentNullException">If either parameter is null.</exception>
        /// <exception cref="Exception">If the type resolution service can't be obtained from the supplied
        /// designer host.</exception>
        /// <exception cref="Exception">If the IComponentIndexService can't be obtained from the supplied
        /// designer host.</exception>
        /// <exception cref="Exception">If more than one components of the singleton type are found in the
        /// designer host.</exception>
        public static bool CanCreateObject(ToolboxItem toolboxItem, IDesignerHost designerHost, out IComponent existingComponent, out string cannotCreateReason)
        {
            if (toolboxItem == null) { throw new ArgumentNullException("toolboxItem"); }
            if (designerHost == null) { throw new ArgumentNullException("designerHost"); }
            ITypeResolutionService tr = designerHost.GetService<ITypeResolutionService>(true);
            existingComponent = null;
            Type theType = null;
            cannotCreateReason = string.Empty;
            // When the toolbox item names an assembly, the type is looked up in that assembly.
            // Otherwise it is resolved by type name through the resolution service alone.
            if (toolboxItem.AssemblyName != null)
            {
                Assembly assembly = tr.GetAssembly(toolboxItem.AssemblyName);
                if (assembly != null)
                {
                    theType = assembly.GetType(toolboxItem.TypeName);
                }
            }
            else
            {
                theType = tr.GetType(toolboxItem.TypeName);
            }
            if (theType == null)
            {
                // A type that can't be resolved is allowed, so a toolbox item is never blocked
                // merely because its type is unknown here.
                return true;
            }
            SingletonAttribute singletonAttribute = GetSingleAttribute(theType, typeof(SingletonAttribute), true) as SingletonAttribute;
            if (singletonAttribute == null)
            {
                return true;
            }
            // A SingletonAttribute whose IsSingleton is false allows creation just as a missing
            // attribute does.
            if (!singletonAttribute.IsSingleton)
            {
                return true;
            }
            IComponentIndexService cis = designerHost.GetService<IComponentIndexService>(true);
            IComponent[] comps = cis.GetComponentsOfType(theType);
            if (comps.Length == 0)
            {
                return true;
            }
            // Two or more existing instances break the singleton rule, so this throws instead of
            // choosing one to report.
            if (comps.Length > 1)
            {
                throw new System.Exception("More than one instances of singleton type '" + theType.Name + "' are found.");
            }
            // Exactly one existing instance blocks creation. That instance and the reason are
            // handed back so the caller can show the reason or select the existing component.
            cannotCreateReason = "A " + theType.Name + " already exists.  Only one component of this type is allowed in a project.";
            existingComponent = comps[0];
            return false;
        }

}
