/*
 * Contract for members that are added to a component at run time. Each member is initialized with
 * its provider, can receive attributes, and carries a visibility, a source and a block type name.
 * Providers are components that hold a DynamicMemberCollection.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using VeracodeAttributes;

using Torrovio.RaltaRix;

namespace RaltaRix.DynamicMembers
{
    #region IDynamicMember

    public interface IDynamicMember : IPostRuntimeDeserialization, ITorrovioMember
    {
        /// <summary>
        /// Receives the provider that the read-only MemberProvider property exposes.
        /// </summary>
        void Initialize(IDynamicMemberProvider memberProvider);

        void AddAttribute(Attribute attribute);

        MemberVisibilityLevel Visibility { get; set; }

        string Source { get; set; }

        string BlockTypeName { get; set; }

        IDynamicMemberProvider MemberProvider { get; }
    }

    #endregion

    #region IDynamicMemberProvider

    public interface IDynamicMemberProvider : IComponent
    {
        DynamicMemberCollection DynamicMembers { get; }
    }

    #endregion
}
