/*
 * Callback contracts for serialization phases. Fixup notifications come before and after reference
 * fixing, and pre-serialization lets an object prepare itself. Post-clone, post-deserialization,
 * post-initialization and post-runtime-deserialization callbacks follow object creation. Further
 * interfaces resolve named component references, track serialization state and create sites.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using RaltaRix.Design;
using RaltaRix.Utils;
using System.ComponentModel.Design.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Serialization
{
    #region IFixupNotification

    public interface IFixupNotification
    {
        /// <summary>
        /// Declared as a pair with no arguments and no return values.
        /// </summary>
        void OnBeforeFixups();
        void OnAfterFixups();
    }

    #endregion

    #region IPreSerialization

    /// <summary>
    /// This interface is used to allow a basic callback to an object which is in the process
    /// of being serialized, so that it can prepare itself.
    /// </summary>
    public interface IPreSerialization
    {
        void OnPreSerialization();
    }

    #endregion

    #region IPostCloneDeserialization

    /// <summary>
    /// This interface is designed to provide a model for an object to provide its own custome
    /// cloning based upon a current instance.  This is typically useful when initializing and
    /// instance of an object based upon the current values of another instance of an object
    /// within the same CLR.
    /// 
    /// This interface should only be used in rare situations.
    /// </summary>
    public interface IPostCloneDeserialization
    {
        /// <summary>
        /// The source instance arrives as object, so the implementer must cast it before copying
        /// values from it.
        /// </summary>
        void OnCloneDeserialized( object originalInstance );
    }

    #endregion

    #region IPostDeserialization

    /// <summary>
    /// This interface is used by with instances which are created by the Design Runtime
    /// System (DRS), which uses a serialization XML stream to instantiate components.  These
    /// components are created via new object calls during the deserialization of the underlying
    /// input stream.  Therefore, during deserialization, they cannot be assigned the context
    /// which will be needed for deployment.  In this framework, this context is
    /// IRuntimeContext.  The system addresses this by use of the interface IPostDeserialization
    /// which allows for callbacks post deserialization when operating in the deserialization 
    /// initializer mode.
    /// </summary>
    public interface IPostDeserialization
    {
        /// <summary>
        /// The sender arrives as object, so the callback itself does not say which context finished
        /// deserializing.
        /// </summary>
        void OnDeserializationComplete( object sender );
    }

    #endregion

    #region IPostInitialization

    public interface IPostInitialization
    {
        void OnInitializationComplete( object sender );
    }

    #endregion

    #region IPostRuntimeDeserialization

    public interface IPostRuntimeDeserialization
    {
        /// <summary>
        /// Receives a service provider rather than a sender, unlike OnDeserializationComplete and
        /// OnInitializationComplete.
        /// </summary>
        void OnPostDeserialize( IServiceProvider serviceProvider );
    }

    #endregion

    #region ISerializableComponent

    /// <summary>
    /// Allows a component to be referenced by name during the deserialization of a given
    /// context.  The component that has supplied a reference implements
    /// ISerializableComponent so that it can satisfy the references to it with the
    /// instances that are known rather than those which are the result of deserialization.
    /// </summary>
    public interface ISerializableComponent : IComponentCreator, IDeserializationCallback
    {
        /// <summary>
        /// Resolves a component name to a known instance.
        /// </summary>
        IComponent GetComponentReference( string componentName );
        /// <summary>
        /// Records which property refers to which component name, so the reference can be resolved
        /// later by name.
        /// </summary>
        void AddComponentReference( string propertyName, string componentName );
    }

    #endregion

    #region ISerializationTypeDescriptorContext

    /// <summary>
    /// Extends ITypeDescriptorContext with a read-only State and with UpdateContext, which sets the
    /// instance, container and provider. ResetContext clears them.
    /// </summary>
    public interface ISerializationTypeDescriptorContext : ITypeDescriptorContext
    {
        SerializationState State { get; }
        void UpdateContext( object instance, IContainer container, IServiceProvider serviceProvider );
        void ResetContext();
    }

    #endregion

    #region ISiteCreator

    public interface ISiteCreator
    {
        /// <summary>
        /// designMode is passed in alongside the name, provider and container, and ISite exposes a
        /// DesignMode property.
        /// </summary>
        ISite CreateSite( IComponent comp, string name, IServiceProvider serviceProvider, IContainer container, bool designMode );
    }

    #endregion
}
