/*
 * Carries the context a serializer hands to type converters and descriptors. It holds the
 * SerializationState given at construction, plus the instance, container and service provider of
 * the object currently being persisted. Callers set those three through UpdateContext before a
 * converter runs and clear them with ResetContext afterwards, so one context object can be reused
 * for many instances. Change notifications do nothing and PropertyDescriptor is always null, so
 * consumers can read through this context but can never track or veto edits.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Serialization
{
    /// <summary>
    /// Provides information about a component, such as its <see cref="IContainer"/>,
    /// that can be used in a type descriptor.
    /// </summary>
    public class SerializationTypeDescriptorContext: ISerializationTypeDescriptorContext
    {
        /// <summary>
        /// Set only by the constructor and kept by ResetContext, unlike the three fields below.
        /// </summary>
        private SerializationState mSerializationState;
        /// <summary>
        /// The instance, container and service provider are replaced together by UpdateContext and
        /// cleared together by ResetContext; all three are null until the first UpdateContext.
        /// </summary>
        private object mInstance;
        private IContainer mContainer;
        private IServiceProvider mServiceProvider;

        public SerializationTypeDescriptorContext( SerializationState state )
        {
            mSerializationState = state;
        }

        /// <summary>
        /// Always returns false; no component change notification takes place.
        /// </summary>
        public bool OnComponentChanging()
        {
            // Under the ITypeDescriptorContext convention, false means the pending change may not
            // go ahead.
            return false;
        }

        /// <summary>
        /// Does nothing; no component change notification takes place.
        /// </summary>
        public void OnComponentChanged()
        {    
        }

        /// <summary>
        /// Gets the container representing this System.ComponentModel.TypeDescriptor
        /// request.
        /// </summary>
        public IContainer Container
        {
            get { return mContainer; }
        }

        /// <summary>
        /// Gets the object that is connected with this type descriptor request.
        /// </summary>
        public object Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Gets the <see cref="PropertyDescriptor"/> that is associated with the given context
        /// item.
        /// </summary>
        public PropertyDescriptor PropertyDescriptor
        {
            // No property is tracked, so a converter that inspects the property descriptor always
            // sees null here.
            get { return null; }
        }

        /// <summary>
        /// Gets a service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>A service object of type serviceType, which may be null if there is no service object of type serviceType.</returns>
        public object GetService( Type serviceType )
        {
            // With no provider, whether before UpdateContext, after ResetContext or because null
            // was passed, every lookup yields null instead of throwing.
            if ( mServiceProvider != null )
            {
                return mServiceProvider.GetService( serviceType );
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the <see cref="SerializationState"/> object associated with this context.
        /// </summary>
        public SerializationState State
        {
            get { return mSerializationState; }
        }

        /// <summary>
        /// Updates the context with the given instance and type descriptors.
        /// </summary>
        /// <param name="instance">The instance which is currently being persisted.</param>
        /// <param name="container">The container which is currently containing the instance.</param>
        /// <param name="serviceProvider">Provides service for the instance.</param>
        public void UpdateContext( object instance, IContainer container, IServiceProvider serviceProvider )
        {
            // Nothing is validated, so any argument may be null; a null serviceProvider makes
            // GetService return null.
            mInstance = instance;
            mContainer = container;
            mServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Clears the per-instance data so the next converter does not see a stale instance or
        /// provider, while State is kept.
        /// </summary>
        public void ResetContext()
        {
            mInstance = null;
            mContainer = null;
            mServiceProvider = null;
        }
    }
}
