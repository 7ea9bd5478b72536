/*
 * Event data for a changed member that adds, to the base data, an optional snapshot of the member
 * before the change. DynamicPropertyInfo.ChangePropertyType raises it through the short
 * constructor, which leaves OldMemberInfo null.
 */
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// Event args for when a member is changed in a extensions collection/list.
  /// </summary>
  public class MemberChangedEventArgs : MemberEventArgs
  {
    /// <summary>
    /// The member before the change.
    /// </summary>
    public MemberInfo OldMemberInfo { get; }

    /// <summary>
    /// Creates and instance of MemberChangedEventArgs
    /// </summary>
    public MemberChangedEventArgs(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider) : this(memberInfo, null, instanceUniqueId, memberProvider)
    {
    }

    /// <summary>
    /// Creates and instance of MemberChangedEventArgs
    /// </summary>
    public MemberChangedEventArgs(MemberInfo memberInfo, MemberInfo oldMemberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
      : base(memberInfo, instanceUniqueId, memberProvider)
    {
      // Null is allowed here; only the new member is null-checked, by the base constructor.
      OldMemberInfo = oldMemberInfo;
    }
  }
}
