/*
 * Removes controls and components from a design surface and destroys them along with the
 * components they own. The public methods first check that the argument is sited, then get
 * IDesignerHost and IComponentChangeService from its site and pass both to the protected
 * overloads. DestroyControl takes the control out of its parent's or adapter's Controls collection
 * inside a changing/changed notification pair, detaches it, and then destroys it. DestroyComponent
 * and DestroyComponentProperties call each other recursively, so a whole tree of owned components
 * is cleared before the host destroys each one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using RaltaRix.Serialization;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Provides design time helper methods for controls and their components
    /// </summary>
    public class ControlDesignerHelper
    {
        /// <summary>
        /// Private constructor to ensure that this static helper class is not instantiated.
        /// </summary>
        private ControlDesignerHelper()
		{
		}

        /// <summary>
        /// Removes the control from its parent and if that operation is successful, deletes the control from the design surface.
        /// </summary>
        /// <param name="control">The <see cref="IControl"/> to delete.</param>
        /// <exception cref="ServiceNotAvailableException">When the appropriate service needed to complete the task was not available.</exception>
        public static void DestroyControl(IControl control)
        {
            //throw when not sited
            if (control == null) throw new ArgumentNullException("control");
            // A site is required because both services below are obtained from it.
            if (control.Site == null) throw new InvalidOperationException("Cannot delete a control if it is not sited.");

            // The host is what finally destroys the component once its properties have been
            // cleared.
            IDesignerHost host = control.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));

            // Every change to a Controls collection or a component list is reported through this
            // service, so it must be present before anything is changed.
            IComponentChangeService changeSvc = control.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeSvc == null) throw new ServiceNotAvailableException(typeof(IComponentChangeService));

            //remove the control from its parent using the IComponentChangeService methods.
            PropertyDescriptor prop;
            // Holds the container that was changed, captured before Remove runs, so
            // OnComponentChanged reports the same object that OnComponentChanging did even if
            // Remove clears control.Parent.
            object obj;
            //control's parent can be null, in which case the control is removed from its adapter
            if (control.Parent != null)
            {
                // The lookup gives null if the parent has no property named "Controls"; the
                // notifications then go out with a null member.
                prop = TypeDescriptor.GetProperties(control.Parent)["Controls"];
                // OnComponentChanging must be raised before the collection is changed and
                // OnComponentChanged after it; no old or new values are passed.
                changeSvc.OnComponentChanging(control.Parent, prop);
                obj = control.Parent;
                control.Parent.Controls.Remove(control);
                changeSvc.OnComponentChanged(obj, prop, null, null);
            }
            else
            {
                // A control with no parent is held directly in its adapter's Controls collection,
                // so the adapter is the object that changes.
                prop = TypeDescriptor.GetProperties(control.Adapter)["Controls"];
                changeSvc.OnComponentChanging(control.Adapter, prop);
                obj = control.Adapter;
                control.Adapter.Controls.Remove(control);
                changeSvc.OnComponentChanged(obj, prop, null, null);
            }

            //remove the control from the adapter.
            control.Detach();

            //destoy the control after we have run the component property destruction method to null
            //out all properties of type icomponent because they will not be sited once the control has been destroyed.
            DestroyComponent(control, host, changeSvc);
        }

        /// <summary>
        /// Hits all of the properties of the componenet, and set properties of type IComponent to null and calls the designer host's DestoryComponet() method.
        /// </summary>
        /// <param name="component"></param>
        /// <exception cref="ServiceNotAvailableException">When the appropriate service needed to complete the task was not available.</exception>
        public static void DestroyComponentProperties(IComponent component)
        {
            //throw when not sited
            if (component == null) throw new ArgumentNullException("component");
            // Same precondition as the other entry points: an unsited component has no services to
            // ask for.
            if (component.Site == null) throw new InvalidOperationException("Cannot delete component properties if the component is not sited.");

            IDesignerHost host = component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));

            IComponentChangeService changeSvc = component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeSvc == null) throw new ServiceNotAvailableException(typeof(IComponentChangeService));

            // Only the owned components are destroyed here; the component itself stays on the
            // design surface.
            DestroyComponentProperties(component, host, changeSvc);
        }

        /// <summary>
        /// Destroys the component using the designer host of its site.
        /// </summary>
        /// <param name="component">The component to be removed.</param>
        /// <exception cref="ServiceNotAvailableException">When the appropriate service needed to complete the task was not available.</exception>
        public static void DestroyComponent(IComponent component)
        {
            //throw when not sited
            if (component == null) throw new ArgumentNullException("component");
            // The checks match DestroyComponentProperties, but this overload also destroys the
            // component itself.
            if (component.Site == null) throw new InvalidOperationException("Cannot delete a component if it is not sited.");

            IDesignerHost host = component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));

            IComponentChangeService changeSvc = component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeSvc == null) throw new ServiceNotAvailableException(typeof(IComponentChangeService));

            // Hands off to the protected overload, which clears the owned components before
            // destroying this one.
            DestroyComponent(component, host, changeSvc);
        }

        /// <summary>
        /// Hits all of the properties of the componenet, and set properties of type IComponent to null and calls the designer host's DestoryComponet() method.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="designerHost"></param>
        /// <param name="changeService"></param>
        protected static void DestroyComponent(IComponent component, IDesignerHost designerHost, IComponentChangeService changeService)
        {
            // Properties are cleared while the component is still sited and readable, and only
            // then does the host destroy it.
            DestroyComponentProperties(component, designerHost, changeService);
            designerHost.DestroyComponent(component);
        }

        /// <summary>
        /// Hits all of the properties of the componenet, and set properties of type IComponent to null and calls the designer host's DestoryComponet() method.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="designerHost"></param>
        /// <param name="changeService"></param>
        protected static void DestroyComponentProperties(IComponent component, IDesignerHost designerHost, IComponentChangeService changeService)
        {
            // enumerate over the component properties and see if any of them return IComponents.
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(component))
            {
                // A property marked to serialize as a reference points at a component that is
                // treated as owned elsewhere, so it is neither cleared nor destroyed.
                SerializeAsReferenceAttribute sr = prop.Attributes[typeof(SerializeAsReferenceAttribute)] as SerializeAsReferenceAttribute;
                if (sr == null || sr.ShouldSerializeAsReference == false)
                {
                    // Properties hidden from serialization are left alone whatever their type.
                    if (prop.SerializationVisibility != DesignerSerializationVisibility.Hidden)
                    {
                        // Only writable properties whose type is a component are cleared, because
                        // SetValue is needed to null them out.
                        if (typeof(IComponent).IsAssignableFrom(prop.PropertyType) && !prop.IsReadOnly)
                        {
                            SerializeAsReferenceAttribute sr1 = prop.Attributes[typeof(SerializeAsReferenceAttribute)] as SerializeAsReferenceAttribute;
                            if (sr1 == null || sr1.ShouldSerializeAsReference == false)
                            {// we know that this property is a component, now cast it
                                // A property whose current value is null, or is not a component,
                                // is skipped.
                                IComponent propVal = prop.GetValue(component) as IComponent;
                                if (propVal != null)
                                {//NOTE: this sets the value to null fixes the problem with redeserialization of the properties is sees the values as assigned and does not recreate them.
                                    // The property is set to null before its value is destroyed,
                                    // so the component no longer points at the destroyed child.
                                    prop.SetValue(component, null);
                                    // Recursion: the child's own component properties and lists
                                    // are processed in the same way before the host destroys it.
                                    DestroyComponent(propVal, designerHost, changeService);
                                }
                            }
                        }
                        else if (prop.SerializationVisibility == DesignerSerializationVisibility.Content && typeof(IList).IsAssignableFrom(prop.PropertyType))
                        {
                            // Some somponents may have collection properties that are of type icomponents. Using
                            // the SerializationVisibility.Content attribute in their metadata, the ShouldSerialize
                            // methods may not be able to discover which of these need to be removed since they may
                            // not all have objects assigned to them
                            changeService.OnComponentChanging(component, prop);
                            // The list is read between the changing and changed notifications; if
                            // it is null, both notifications are still raised.
                            IList list = prop.GetValue(component) as IList;
                            if (list != null)
                            {
                                // The loop runs over a copy, so it does not depend on the list
                                // staying the same while its items are destroyed.
                                object[] innerValues = new object[list.Count];
                                list.CopyTo(innerValues, 0);
                                foreach (Object val in innerValues)
                                {// we know that this property is a collection of components, now cast each value
                                    // Items that are not components are skipped. For a list
                                    // holding componentA, a string and componentB, A and then B
                                    // are destroyed and the string is left; the items are not
                                    // removed from the list here.
                                    if (val is IComponent) DestroyComponent((IComponent)val, designerHost, changeService);
                                }
                            }
                            // Raised on every path through this branch, so each
                            // OnComponentChanging above is matched.
                            changeService.OnComponentChanged(component, prop, null, null);
                        }
                    }
                }
            }
        }
    }
}
