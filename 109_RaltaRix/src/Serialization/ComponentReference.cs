/*
 * Holds a component that is referred to by name through a property of some object. It records the
 * owning instance, the property name, the referenced component's name, and whether the reference
 * targets a Component, a UIElement or either. All four values are set once in the constructor and
 * exposed as read-only fields.
 */
using System.ComponentModel;

namespace RaltaRix.Serialization
{
    public class ComponentReference
    {
        #region constructor
        /// <summary>
        /// Creates a reference to a named component held by a property of the instance
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="propertyName"></param>
        /// <param name="componentName"></param>
        /// <param name="referenceType"></param>
        public ComponentReference(object instance, string propertyName, string componentName, ComponentReferenceType referenceType)
        {
            Instance = instance;
            PropertyName = propertyName;
            ComponentName = componentName;
            ReferenceType = referenceType;
        }

        /// <summary>
        /// Omitting the reference type accepts either kind of store, ComponentReferenceType.Any.
        /// </summary>
        public ComponentReference(object instance, string propertyName, string componentName) : this(instance,propertyName,componentName,ComponentReferenceType.Any)
        {
        }
        #endregion

        #region public fields
        /// <summary>
        /// The instance having the [ControlList] on it
        /// </summary>
        public readonly object Instance;

        /// <summary>
        /// The name of the property with the [ControlList] attribute
        /// </summary>
        public readonly string PropertyName;
        /// <summary>
        /// Original named component - now may not exist if copy has since changed it's name
        /// </summary>
        public readonly string ComponentName;
        /// <summary>
        /// Is the underlying store one of Component or UIElement or Any?
        /// </summary>
        public readonly ComponentReferenceType ReferenceType;
        #endregion
    }
}
