/*
 * Handler contracts for dynamic members. Events, methods and properties are reached by name plus a
 * source string rather than through compiled members. IMemberChangeService pairs four events with
 * On methods for added, removed, changed and renamed members, and BeginUpdate and EndUpdate
 * bracket batches of such calls.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using VeracodeAttributes;
using TorrovioRaltaRix = Torrovio.RaltaRix;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.DynamicMembers
{
    #region IDynamicEventHandler

    public interface IDynamicEventHandler
    {
        /// <summary>
        /// Returns both results through out parameters: the object that owns the event and its
        /// EventInfo.
        /// </summary>
        void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source);
    }

    #endregion

    #region IDynamicMethodHandler

    public interface IDynamicMethodHandler
    {
        /// <summary>
        /// Parameters travel as an object array and the result as object. Callers must supply
        /// arguments in the method's order and cast the result.
        /// </summary>
        object InvokeMethod(string methodName, object[] parameters, string source);
    }

    #endregion

    #region IDynamicPropertyHandler

    public interface IDynamicPropertyHandler
    {
        /// <summary>
        /// Values are typed object in both the getter and the setter, and the source string is
        /// passed along with the name.
        /// </summary>
        object GetPropertyValue(string propertyName, string source);
        void SetPropertyValue(string propertyName, object newValue, string source);
    }

    #endregion

    #region IDynamicPropertyProvider

    public interface IDynamicPropertyProvider
    {
        /// <summary>
        /// Resolves a dynamic property by name to a PropertyInfo.
        /// </summary>
        PropertyInfo GetDynamicProperty(string name);
    }

    #endregion

    #region IInvokable

    public interface IInvokable
    {
        void PreInvoke();
    }

    #endregion

    #region IMemberChangeService

    public interface IMemberChangeService
    {
        event EventHandler<MemberEventArgs> MemberAdded;
        event EventHandler<MemberEventArgs> MemberRemoved;
        event EventHandler<MemberChangedEventArgs> MemberChanged;
        event EventHandler<MemberRenameEventArgs> MemberRenamed;
        void BeginUpdate();
        void EndUpdate();
        void OnMemberAdded( MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider );
        void OnMemberRemoved( MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider );
        void OnMemberChanged( MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider );
        /// <summary>
        /// The overloads that take oldMemberInfo carry both the old and the new MemberInfo but no
        /// member provider.
        /// </summary>
        void OnMemberChanged( MemberInfo memberInfo, MemberInfo oldMemberInfo, ComponentIdentity instanceUniqueId );
        void OnMemberRenamed( string oldName, string newName, MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider );
        /// <summary>
        /// The rename overloads pass the old and new names as strings in addition to the MemberInfo
        /// values.
        /// </summary>
        void OnMemberRenamed( string oldName, string newName, MemberInfo memberInfo, MemberInfo oldMemberInfo, ComponentIdentity instanceUniqueId );
    }

    #endregion

    #region IMutableMember

    public interface IMutableMember
    {
        /// <summary>
        /// A single member exposes its own alias name and its own rename and change events, which
        /// use the same argument types as IMemberChangeService.
        /// </summary>
        string AliasName { get; }
        event EventHandler<MemberRenameEventArgs> MemberRenamed;
        event EventHandler<MemberChangedEventArgs> MemberChanged;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Property accessors keyed by name, matching the getter and setter of IDynamicPropertyHandler
    /// without the source string.
    /// </summary>
    public delegate object GetValueDelegate(string propertyName);
    public delegate void SetValueDelegate(string propertyName, object value);

    #endregion

    #region Interfaces

    /// <summary>
    /// Returns a bool for a proposed connection, given the dynamic property, the identity of the
    /// component it comes from and that component's PropertyInfo.
    /// </summary>
    public delegate bool ValidateConnectionHandler(DynamicPropertyInfo propInfo, ComponentIdentity fromConnectableID, PropertyInfo fromPropInfo);

    #endregion
}
