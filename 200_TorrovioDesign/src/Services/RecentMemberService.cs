/*
 * Keeps, per type full name, a short persisted list of the members a user last used, at most
 * RECENT_MEMBER_LIMIT entries, some of which can be locked in place. Every public method first
 * calls Initialize, which loads the RecentMembers model from the configuration service once, and
 * every change is written back by saving that same shared instance. Members are stored as slim
 * prototypes and compared with Matches, so SetMostRecentMember, SetRecentMemberLock and
 * RemoveRecentMember must build prototypes the same way to find one another's entries.
 * GetRecentMembers turns the stored prototypes back into live members of the given instance or
 * type.
 */
namespace Torrovio.Design.Services;

using RaltaRix;
using global::RaltaRix.CrossPlatform.Prototypes;
using global::RaltaRix.DynamicMembers;
using global::RaltaRix.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ILogger = Torrovio.Shared.ILogger;

[Service(typeof(IRecentMemberService), ServiceType.Internal, SupportedContainers.Studio)]
public class RecentMemberService : IRecentMemberService
{
    private readonly IConfigurationService mConfigurationService;
    private readonly ILogger mLogger;
    private readonly IMemberService mMemberService;
    private readonly IReflectorService mReflectorService;
    /// <summary>
    /// Loaded lazily by Initialize; null until the first public call, then shared by all methods
    /// and saved as one object.
    /// </summary>
    private RecentMembers mRecentMembers;
    private bool mInitialized = false;

    /// <summary>
    /// Cap on stored entries per type and also the minimum length of the list GetRecentMembers
    /// returns, since it pads up to this count.
    /// </summary>
    public const int RECENT_MEMBER_LIMIT = 4;

    public RecentMemberService(IConfigurationService configurationService,ILogger logger, IMemberService memberService, IReflectorService reflectorService)
    {
        mConfigurationService = configurationService;
        mLogger = logger;
        mMemberService = memberService;
        mReflectorService = reflectorService;
    }

    /// <summary>
    /// Moves memberInfo to the front of the type's list, keeps locked entries at their positions,
    /// drops the oldest unlocked entries to stay within the limit, and saves. topMost only matters
    /// when a locked entry at index 0 has pushed the new entry down.
    /// </summary>
    public void SetMostRecentMember(Type type, MemberInfo memberInfo, bool topMost = false)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (memberInfo == null)
        {
            throw new ArgumentNullException(nameof(memberInfo));
        }

        Initialize();
        string aliasName = null;
        bool useHalftone = true;
        bool useBaseMember = true;
        // Dynamic members are recorded only when the type lists their alias in
        // KnownDynamicMemberNamesAttribute; other dynamic members are ignored without error.
        // Recorded ones keep the alias and turn off halftone and base-member handling in the
        // prototype.
        if (memberInfo is IMutableMember mutableMember)
        {
            KnownDynamicMemberNamesAttribute knownNames = type.GetCustomAttribute<KnownDynamicMemberNamesAttribute>();
            if (knownNames == null || !knownNames.Names.Contains(mutableMember.AliasName))
            {
                return;
            }
            aliasName = mutableMember.AliasName;
            useHalftone = false;
            useBaseMember = false;
        }

        // First member for this type: its list is created with that one entry and saved at once.
        if (!mRecentMembers.TypeMembers.TryGetValue(type.FullName, out TypeMembers typeMembers))
        {
            TypeMembers typeMembersToAdd = new TypeMembers
            {
                TypeName = type.FullName,
                Members = new List<MemberPrototypeStatus>() { new MemberPrototypeStatus
                {
                    Member = MemberPrototypeHelper.GetMemberPrototypeSlim(memberInfo, aliasName, useHalftone, useBaseMember)
                } }
            };

            mRecentMembers.TypeMembers.Add(type.FullName, typeMembersToAdd);
            mConfigurationService.Save(mRecentMembers);
        }
        else
        {
            // Index above which an unlocked entry falls out; each locked entry found lowers it by
            // one, so locked entries use up room otherwise left for unlocked ones.
            int freeSlots = RECENT_MEMBER_LIMIT - 1;
            MemberPrototypeSlim memberPrototype = MemberPrototypeHelper.GetMemberPrototypeSlim(memberInfo, aliasName, useHalftone, useBaseMember);
            List<(int index, MemberPrototypeStatus member)> lockedMembers = [];
            List<int> indexesToRemove = [];

            // Walks backwards so indexesToRemove ends up in descending order, which lets RemoveAt
            // run in that order without shifting indexes still waiting to be removed.
            for (int i = typeMembers.Members.Count - 1; i >= 0; i--)
            {
                var member = typeMembers.Members[i];
                bool isSameMember = memberPrototype.Matches(member.Member, false);

                // A locked entry for the same member keeps its slot; only its prototype is
                // refreshed and nothing else in the list moves.
                if (member.IsLocked && isSameMember)
                {
                    member.Member = memberPrototype;
                    mConfigurationService.Save(mRecentMembers);
                    return;
                }

                // wait till the whole list has been processed
                // because locked member can be in the list twice
                if (member.IsLocked)
                {
                    lockedMembers.Add((i, member));
                    indexesToRemove.Add(i);
                    freeSlots--;
                }
                else if (isSameMember || i > freeSlots)
                {
                    indexesToRemove.Add(i);
                }
            }

            // Locked entries are taken out as well so the insert at 0 shifts only unlocked ones;
            // they are put back right after.
            indexesToRemove.ForEach(typeMembers.Members.RemoveAt);
            typeMembers.Members.Insert(0, new MemberPrototypeStatus
            {
                Member = memberPrototype
            });

            // Reversed into ascending index order so each re-insert at its old index restores the
            // original positions. Example: [A, B locked, C, D] plus new E gives [E, A, C, D], then
            // B goes back to 1: [E, B, A, C, D].
            lockedMembers.Reverse();
            lockedMembers.ForEach(lockedMember =>
            {
                typeMembers.Members.Insert(lockedMember.index, lockedMember.member);
            });

            // Example: [A locked, B, C, D] plus new E ends as [A, E, B, C, D] once A returns to
            // index 0; topMost then moves E to index 0.
            if (topMost)
            {
                var existingMemberToTopIndex = typeMembers.Members.FindIndex(m => memberPrototype.Matches(m.Member, false));
                if (existingMemberToTopIndex > 0)
                {
                    var member = typeMembers.Members.ElementAt(existingMemberToTopIndex);
                    typeMembers.Members.RemoveAt(existingMemberToTopIndex);
                    typeMembers.Members.Insert(0, member);
                }
            }

            // Only the last entry is trimmed, e.g. [E, B, A, C, D] becomes [E, B, A, C].
            if (typeMembers.Members.Count > RECENT_MEMBER_LIMIT)
            {
                typeMembers.Members.RemoveAt(typeMembers.Members.Count - 1);
            }

            mConfigurationService.Save(mRecentMembers);
        }
    }

    /// <summary>
    /// Returns the live members behind the stored entries for the type of instanceOrType, in stored
    /// order and at most memberCount of them, then pads with empty MemberInfoStatus items until
    /// there are RECENT_MEMBER_LIMIT; with memberCount 2 and two matches the result still has four
    /// items.
    /// </summary>
    public IEnumerable<MemberInfoStatus> GetRecentMembers(object instanceOrType, int memberCount)
    {
        if (instanceOrType == null)
        {
            throw new ArgumentNullException(nameof(instanceOrType));
        }

        if (memberCount < 1)
        {
            throw new ArgumentException($"{nameof(memberCount)} cannot be less than 1");
        }

        Initialize();
        List<MemberInfoStatus> members = [];
        // Entries are looked up by the FullName of the type the reflector service resolves, which
        // must equal the FullName used when SetMostRecentMember stored them.
        Type type = mReflectorService.GetTypeFromInstance(instanceOrType);
        bool shouldSaveFlag = false;
        if (mRecentMembers.TypeMembers.TryGetValue(type.FullName, out TypeMembers typeMembers))
        {
            // Iterates a copy because stale dynamic entries are removed from Members inside the
            // loop.
            foreach (var memberStatus in typeMembers.Members.ToList())
            {
                MemberPrototypeSlim memberPrototype = memberStatus.Member;
                bool isAvailable = true;
                // Candidates with the stored name come from the member service and the prototype
                // picks the one that matches; events are searched among instance members only. Any
                // other member kind throws, so only events, methods and properties can be
                // resolved.
                MemberInfo matchingMember = memberPrototype.MemberType switch
                {
                    MemberTypes.Event => memberPrototype.GetMatchingMember(
                            mMemberService.GetEvents(instanceOrType, MemberFlags.Instance | MemberFlags.Public)
                                .Where(e => e.Name == memberPrototype.Name)),

                    MemberTypes.Method => memberPrototype.GetMatchingMember(
                            mMemberService.GetMethods(instanceOrType, MemberFlags.Static | MemberFlags.Instance | MemberFlags.Public)
                                .Where(m => m.Name == memberPrototype.Name)),

                    MemberTypes.Property => memberPrototype.GetMatchingMember(
                            mMemberService.GetProperties(instanceOrType, MemberFlags.Static | MemberFlags.Instance | MemberFlags.Public, PropertyFlags.None)
                                .Where(p => p.Name == memberPrototype.Name)),

                    _ => throw new ApplicationException($"{type.FullName} {memberPrototype.MemberType} {memberPrototype.Name} is not supported as Recent Member."),
                };

                if (matchingMember == null)
                {
                    mLogger.LogWarning<RecentMemberService>(StudioLoggerConsts.DESIGN,
                        $"GetMatchingMember returned null for instance member: {type.FullName} {memberPrototype.MemberType} {memberPrototype.Name}.");

                    // A method prototype with a non-blank alias is shown by its alias; every other
                    // prototype by its Name.
                    string memberName = memberPrototype is MethodPrototypeSlim methodPrototype && !string.IsNullOrWhiteSpace(methodPrototype.AliasName)
                        ? methodPrototype.AliasName
                        : memberPrototype.Name;
                        
                    // remove non-existing recent members from **dynamic** type
                    if (TypeDescriptor.GetAttributes(instanceOrType.GetType())[typeof(DynamicMembersAttribute)] is DynamicMembersAttribute)
                    {
                        // Checked on the runtime type of instanceOrType itself; the stale entry
                        // leaves the stored list, is saved once after the loop, and counts nothing
                        // toward memberCount.
                        typeMembers.Members.Remove(memberStatus);
                        shouldSaveFlag = true;
                        continue;
                    }

                    // On other types the missing member stays stored and comes back as an
                    // unavailable placeholder that still carries its prototype, so
                    // SetRecentMemberLock can find it later.
                    matchingMember = new EmptyMemberInfo(memberName, memberPrototype.MemberType, memberPrototype);
                    isAvailable = false;
                }

                members.Add(new MemberInfoStatus
                {
                    Member = matchingMember,
                    IsLocked = memberStatus.IsLocked,
                    IsAvailable = isAvailable
                });
                // Stops once memberCount is reached; later stored entries are neither resolved nor
                // checked for staleness.
                if (members.Count == memberCount)
                {
                    break;
                }
            }
        }

        if (shouldSaveFlag)
        {
            mConfigurationService.Save(mRecentMembers);
        }

        if (members.Count < RECENT_MEMBER_LIMIT)
        {
            mLogger.LogInformation<RecentMemberService>(StudioLoggerConsts.DESIGN, $"Unable to find {RECENT_MEMBER_LIMIT} members for instance of Type {type.FullName}");
            for (int id = members.Count; id < RECENT_MEMBER_LIMIT; id++)
            {
                members.Add(new MemberInfoStatus());
            }
        }

        return members;
    }

    /// <summary>
    /// Sets the lock flag on the first stored entry matching memberInfo; unlike the other setters
    /// it throws when the type has no entries or the member is not stored.
    /// </summary>
    public void SetRecentMemberLock(Type type, MemberInfo memberInfo, bool isLocked)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (memberInfo == null)
        {
            throw new ArgumentNullException(nameof(memberInfo));
        }

        Initialize();
        if (!mRecentMembers.TypeMembers.TryGetValue(type.FullName, out TypeMembers typeMembers))
        {
            throw new ArgumentException("Recent member is not found for type " + type.Name + ".");
        }

        MemberPrototypeSlim memberPrototype;
        // A placeholder from GetRecentMembers carries the stored prototype, so it is matched as-is
        // instead of rebuilding one from a member that no longer exists.
        if (memberInfo is EmptyMemberInfo emptyMemberInfo)
        {
            memberPrototype = emptyMemberInfo.MemberPrototype;
        }
        else
        {
            // Dynamic methods are matched without halftone and base-member handling, like known
            // dynamic members in SetMostRecentMember; no alias is passed here.
            bool useHalftone = !(memberInfo is DynamicMethodInfo);
            bool useBaseMember = !(memberInfo is DynamicMethodInfo);
            memberPrototype = MemberPrototypeHelper.GetMemberPrototypeSlim(memberInfo, aliasName: null, useHalftone, useBaseMember);
        }

        var member = typeMembers.Members.FirstOrDefault(m => memberPrototype.Matches(m.Member, false));

        if (member == null)
        {
            throw new ArgumentException($"Recent member is not found for type {type.Name} member {memberInfo.Name}.");
        }
            
        member.IsLocked = isLocked;
        mConfigurationService.Save(mRecentMembers);
    }

    /// <summary>
    /// Removes the first stored entry matching memberInfo and saves; unknown types, unknown members
    /// and unlisted dynamic members return without any change.
    /// </summary>
    public void RemoveRecentMember(Type type, MemberInfo memberInfo)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (memberInfo == null)
        {
            throw new ArgumentNullException(nameof(memberInfo));
        }

        Initialize();
        string aliasName = null;
        bool useHalftone = true;
        bool useBaseMember = true;
        // Same prototype rules as SetMostRecentMember, so the built prototype matches what was
        // stored.
        if (memberInfo is IMutableMember mutableMember)
        {
            KnownDynamicMemberNamesAttribute knownNames = type.GetCustomAttribute<KnownDynamicMemberNamesAttribute>();
            if (knownNames == null || !knownNames.Names.Contains(mutableMember.AliasName))
            {
                return;
            }

            aliasName = mutableMember.AliasName;
            useHalftone = false;
            useBaseMember = false;
        }

        if (!mRecentMembers.TypeMembers.TryGetValue(type.FullName, out TypeMembers typeMembers))
        {
            return;
        }

        var memberPrototype = MemberPrototypeHelper.GetMemberPrototypeSlim(memberInfo, aliasName, useHalftone, useBaseMember);
        var member = typeMembers.Members.FirstOrDefault(member => memberPrototype.Matches(member.Member, false));

        if (member == null)
        {
            return;
        }
            
        typeMembers.Members.Remove(member);
        mConfigurationService.Save(mRecentMembers);
    }

    /// <summary>
    /// Loads the model only once; a missing configuration gives an empty dictionary, so callers
    /// never see a null model.
    /// </summary>
    private void Initialize()
    {
        if (mInitialized)
        {
            return;
        }

        mConfigurationService.Load(out mRecentMembers);
        if (mRecentMembers == null)
        {
            mRecentMembers = new RecentMembers
            {
                TypeMembers = new()
            };
        }

        mInitialized = true;
    }
}
/// <summary>
/// One type's recent list, with the most recent entry at index 0; persisted as part of
/// RecentMembers.
/// </summary>
internal class TypeMembers
{
    public string TypeName { get; set; }
    public List<MemberPrototypeStatus> Members { get; set; }
}

internal class RecentMembers
{
    /// <summary>
    /// Keyed by the type's FullName.
    /// </summary>
    public Dictionary<string, TypeMembers> TypeMembers { get; set; }
}

internal class MemberPrototypeStatus
{
    /// <summary>
    /// The member can hold a subtype such as MethodPrototypeSlim, which GetRecentMembers tests for.
    /// </summary>
    [JsonIncludeTypeName]
    public MemberPrototypeSlim Member { get; set; }
    public bool IsLocked { get; set; }
}

/// <summary>
/// Result item of GetRecentMembers; padding items have a null Member and both flags false.
/// </summary>
public class MemberInfoStatus
{
    public MemberInfo Member { get; set; }
    public bool IsLocked { get; set; }
    public bool IsAvailable { get; set; }
}
