/*
 * Declares recent-member tracking keyed by a type and a MemberInfo. Members can be set as most
 * recent (optionally on top), locked or unlocked, removed, and read with a member count.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IRecentMemberService
{
    void SetMostRecentMember(Type type, MemberInfo memberInfo, bool topMost = false);
    void SetRecentMemberLock(Type type, MemberInfo memberInfo, bool isLocked);
    /// <summary>
    /// instanceOrType is typed object, so it accepts either an instance or a Type.
    /// </summary>
    IEnumerable<MemberInfoStatus> GetRecentMembers(object instanceOrType, int memberCount);
    void RemoveRecentMember(Type type, MemberInfo memberInfo);
}
