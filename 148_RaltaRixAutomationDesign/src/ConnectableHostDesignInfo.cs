/*
 * Holds the default designer flags for a connectable host type as overridable properties: hosts
 * need no MemberInfo, can be renamed, do not always execute and allow show keys. Subclasses named
 * through ConnectableDesignInfoAttribute override only the flags they change, and
 * ConnectableHelperx reads these values for a given type.
 */
using System;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Exposes the ability to specify designer behavior for a given
  /// <see cref="IConnectableHost"/> Type.
  /// This type is specified via the <see cref="ConnectableDesignInfoAttribute"/>
  /// attribute.
  /// </summary>
  /// <seealso cref="IConnectableHost"/>
  /// <seealso cref="ConnectableDesignInfoAttribute"/>
  public class ConnectableHostDesignInfo
  {
    #region Properties
    /// <summary>Gets whether instances of this <see cref="IConnectableHost"/> must be instantiated with a MemberInfo.</summary>
    public virtual bool MustHostMember
    {
      get
      {
        return false;
      }
    }

    /// <summary>Gets whether instances of this <see cref="IConnectableHost"/> can be renamed on a <see cref="ConnectionBlockHost"/>.</summary>
    public virtual bool CanRenameInstance
    {
      get
      {
        // A host type that must not be renamed needs a subclass that overrides this to false.
        return true;
      }
    }

    /// <summary>Gets whether instances of this <see cref="IConnectableHost"/> always execute disregarding their output blocks.</summary>
    public virtual bool AlwaysExecutes
    {
      get
      {
        return false;
      }
    }    

    /// <summary>Gets whether instances of this <see cref="IConnectableHost"/> allow show keys when referenced by on other <see cref="IConnectables"/>.</summary>
    public virtual bool AllowShowKeys
    {
      get
      {
        return true;
      }
    }
    #endregion
  }
}
