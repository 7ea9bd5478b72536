/*
 * Base event data naming the affected member, the identity of the component instance it belongs
 * to, and the provider that owns it. The changed-member and rename event arguments both build on
 * it.
 */
using System;
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// Event args for when a member is changed in a extensions collection/list.
  /// </summary>
  public class MemberEventArgs : EventArgs
  {
    /// <summary>
    /// The member that was changed
    /// </summary>
    public MemberInfo MemberInfo { get; }

    /// <summary>
    /// The instance uid of the component(if any) this is an extension for.
    /// </summary>
    public ComponentIdentity InstanceUniqueId { get; }

    /// <summary>
    /// The dynamic member that owns the member info.
    /// </summary>
    public IDynamicMemberProvider MemberProvider { get; }

    /// <summary>
    /// Creates and instance of MemberEventArgs
    /// </summary>
    public MemberEventArgs(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
    {
      // Only the member is required; instanceUniqueId and memberProvider are stored without checks
      // and may be null.
      if (memberInfo == null)
      {
        throw new ArgumentNullException("memberInfo");
      }
      MemberInfo = memberInfo;
      InstanceUniqueId = instanceUniqueId;
      MemberProvider = memberProvider;
    }
  }
}
