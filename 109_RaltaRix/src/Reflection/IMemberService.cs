/*
 * Member lookup contract. Members are fetched by component identity, instance or type, either
 * singly by name and kind or in bulk filtered by MemberFlags and PropertyFlags. It also answers
 * entry-point, exit-point and description queries for design components.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Design;
using VeracodeAttributes;
using RaltaRix.Design;
using RaltaRix.Solution;

namespace RaltaRix.Reflection
{
    public interface IMemberService
    {
        IEnumerable<MemberInfo> GetMembers(ComponentIdentity componentId);
        IEnumerable<MemberInfo> GetMembers(object instance);
        /// <summary>
        /// Returns a sequence because one name can match several members, for example method
        /// overloads.
        /// </summary>
        IEnumerable<MemberInfo> GetMember(string memberName, MemberTypes memberType, object instance);
        IEnumerable<MemberInfo> GetMember(string memberName, MemberTypes memberType, object instance, MemberFlags memberFlags);
        PropertyInfo GetProperty(string propertyName, object instance);
        IEnumerable<MethodInfo> GetMethod(string methodName, object instance);
        MethodInfo GetEntryPointMethod(IDesignComponent designComponent);
        bool ContainsExitPoint(IDesignComponent designComponent);
        EventInfo GetEvent(string eventName, object instance);
        /// <summary>
        /// instanceOrType is object and accepts either an instance or a Type.
        /// </summary>
        IEnumerable<PropertyInfo> GetProperties(object instanceOrType, MemberFlags memberFlags, PropertyFlags propertyFlags);
        IEnumerable<MethodInfo> GetMethods(object instanceOrType, MemberFlags memberFlags);
        IEnumerable<EventInfo> GetEvents(object instanceOrType, MemberFlags memberFlags);
        string GetDescription(MemberInfo memberInfo);
    }

    /// <summary>
    /// Flags combine bitwise. All is 15, made of AlwaysHidden 1, System 2, Dynamic 4 and Extension
    /// 8, so it excludes Instance, Static, Public and the higher bits. For example, All | Public is
    /// 79.
    /// </summary>
    [Flags]
    public enum MemberFlags
    {
        None = 0,
        AlwaysHidden = 1,
        System = 2,
        Dynamic = 4,
        Extension = 8,
        All = 15,
        // The member service lists public instance and static members either way.
        Instance = 16,
        Static = 32,
        Public = 64,
        // Names are matched without regard to case.
        IgnoreCase = 128,
        // Asked by the RASL property writer; the member service of this version reads nothing from it.
        IDesignProperties = 256,
        // Asked by the Citrix ICA adapter search for the user's own members; the member service of this version reads nothing from it.
        IncludeUser = 512
    }

    /// <summary>
    /// All is 3, made of Index 1 and Lowest 2. Read 4 and Write 8 lie outside All, so Read | Write
    /// is 12 and All | Read is 7.
    /// </summary>
    [Flags]
    public enum PropertyFlags
    {
        None = 0,
        Index = 1,
        Lowest = 2,
        All = 3,
        // Only properties that can be read / written.
        Read = 4,
        Write = 8
    }
}
