/*
 * Event data for a rename that carries the old and new names on top of the changed-member data.
 * DynamicPropertyInfo.Rename raises it with the previous and new alias through the five-argument
 * constructor, which sets no old member info.
 */
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// Event args for when a member is renamed in a extensions collection/list.
  /// </summary>
  public class MemberRenameEventArgs : MemberChangedEventArgs
  {
    /// <summary>
    /// The previous name of the member.
    /// </summary>
    public string OldName { get; }

    /// <summary>
    /// The new name of the member.
    /// </summary>
    public string NewName { get; }

    /// <summary>
    /// Creates and instance of MemberRenameEventArgs
    /// </summary>
    public MemberRenameEventArgs(string oldName, string newName, MemberInfo memberInfo,
                                  ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider) 
      : this(oldName, newName, memberInfo, null, instanceUniqueId, memberProvider)
    {
    }

    /// <summary>
    /// Creates and instance of MemberRenameEventArgs
    /// </summary>
    public MemberRenameEventArgs(string oldName, string newName, MemberInfo memberInfo, MemberInfo oldMemberInfo, 
                                 ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
      : base(memberInfo, oldMemberInfo, instanceUniqueId, memberProvider)
    {
      // The names are stored as given and are not compared, so a rename to the same alias carries
      // equal OldName and NewName.
      OldName = oldName;
      NewName = newName;
    }
 
  }
}
