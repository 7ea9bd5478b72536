/*
 * Turns slim member prototypes into dynamic method, property and event members, either by kind or
 * through the general CreateDynamicMember. It also finds the existing member that matches a
 * prototype, searching either a type or a given set of members.
 */
using RaltaRix.DynamicMembers;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System;

namespace RaltaRix.CrossPlatform.Prototypes;

/// <summary>
/// Provides service to convert slim member prototypes to full member objects.
/// </summary>
public interface IPrototypeHelperService
{
    MemberInfo CreateDynamicMember(MemberPrototypeSlim prototype);
    DynamicMethodInfo CreateDynamicMethod(MethodPrototypeSlim prototype);
    DynamicPropertyInfo CreateDynamicProperty(PropertyPrototypeSlim prototype);
    DynamicEventInfo CreateDynamicEvent(EventPrototypeSlim prototype);
    MemberInfo GetMatchingMember(MemberPrototypeSlim prototype, Type type);
    MemberInfo GetMatchingMember(MemberPrototypeSlim prototype, IEnumerable<MemberInfo> members);
}
