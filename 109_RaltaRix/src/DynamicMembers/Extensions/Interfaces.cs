/*
 * Contracts for component extensions. An extension is initialized with a component, one service
 * returns a component's extensions as an object array, and another returns their types.
 * ICustomExtensible supplies its own extensible type name.
 */
using System;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using VeracodeAttributes;

namespace RaltaRix.DynamicMembers.Extensions
{
    #region IExtensibleBase

    public interface ICustomExtensible
    {
        string ExtensibleTypeName { get; }
    }

    #endregion

    #region IExtension

    public interface IExtension
    {
        void Initialize(IComponent component);
    }

    #endregion

    #region IExtensionService

    public interface IExtensionService
    {
        object[] GetExtensions(IComponent component);
    }

    #endregion

    #region IExtensionTypeService

    public interface IExtensionTypeService
    {
        Type[] GetExtensionTypes(IComponent component);
    }

    #endregion

}
