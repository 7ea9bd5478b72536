/*
 * Overrides only MustHostMember, to true, so properties hosts must be created with a MemberInfo;
 * the renaming, execution and show-key flags keep the ConnectableHostDesignInfo defaults.
 */
namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Exposes the ability to specify designer behavior for a 
  /// <see cref="ConnectableProperties"/>.
  /// </summary>
  /// <seealso cref="ConnectableDesignInfoAttribute"/>
  /// <seealso cref="ConnectableProperties"/>
  public class ConnectablePropertiesDesignInfo : ConnectableHostDesignInfo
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
