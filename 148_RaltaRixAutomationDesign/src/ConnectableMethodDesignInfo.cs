/*
 * Marks method hosts as needing a MemberInfo by overriding MustHostMember to true, leaving every
 * other flag at the ConnectableHostDesignInfo default.
 */
namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Exposes the ability to specify designer behavior for a 
  /// <see cref="ConnectableMethod"/>.
  /// </summary>
  /// <seealso cref="ConnectableDesignInfoAttribute"/>
  /// <seealso cref="ConnectableMethod"/>
  public class ConnectableMethodDesignInfo : ConnectableHostDesignInfo
  {
    /// <summary>Gets whether instances of this <see cref="IConnectableHost"/> must be instantiated with a MemberInfo.</summary>
    public override bool MustHostMember
    {
      get
      {
        return true;
      }
    }
  }
}
