/*
 * Answers design-time questions about connectable host types using the
 * ConnectableDesignInfoAttribute found for a type. Each query comes as a pair: the
 * IConnectableHost overload rejects null and forwards the host's runtime type, and the Type
 * overload rejects null and reads one flag from GetDesigner(Type). GetDesigner(Type) is the shared
 * step every flag query goes through, and it throws when the type has no such attribute.
 * GetConnectionBlockColor works separately: it reads ConnectionBlockColorAttribute from the host's
 * InstanceType rather than from the host's own type, and falls back to the default color.
 */
using System;
using System.Reflection;
using System.ComponentModel.Design;
using Torrovio.Exceptions;
using RaltaRix.Utils;
using RaltaRix.Serialization;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Helper to retrieve and interpret the <see cref="ConnectableDesignInfoAttribute"/> of a <see cref="Connectable"/> <see cref="Type"/>.
  /// </summary>
  public static class ConnectableHelperx
  {
    /// <summary>
    /// Retrieves the helper <see cref="ConnectableHostDesignInfo"/> for the specified <see cref="IConnectable"/>.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="IConnectableHost"/> for which to retrieve the designer.
    /// </param>
    /// <returns>The <see cref="ConnectableHostDesignInfo"/> of the specified <see cref="IConnectableHost"/>.</returns>
    public static ConnectableHostDesignInfo GetDesigner(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }

      // Uses the host object's own runtime type, not its InstanceType, so the attribute lookup is
      // made against the host class.
      return GetDesigner(connectableHost.GetType());
    }

    /// <summary>
    /// Retrieves the helper <see cref="ConnectableHostDesignInfo"/> for the specified <see cref="Type"/>.
    /// </summary>
    /// <param name="connectableType">
    /// The <see cref="IConnectable"/> for which to retrieve the designer.
    /// </param>
    /// <returns>The <see cref="ConnectableHostDesignInfo"/> of the specified connectable type.</returns>
    public static ConnectableHostDesignInfo GetDesigner(Type connectableType)
    {
      if (connectableType == null)
      {
        throw new ArgumentNullException("connectableType");
      }
      // The as cast yields null both when no attribute is found and when the result is of some
      // other type, and both cases end in the exception below.
      ConnectableDesignInfoAttribute attr = HierarchyHelper.GetSingleAttribute(connectableType, typeof(ConnectableDesignInfoAttribute), true) as ConnectableDesignInfoAttribute;
      if (attr == null)
      {
        // A missing attribute is reported as NullReferenceException carrying the full type name,
        // not as an ArgumentException, so callers that catch by exception type must catch this
        // one.
        throw new NullReferenceException("Could not get ConnectableDesignerAttribute for Type: " + connectableType.FullName);
      }
      return null;
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="IConnectableHost"/> must be instantiated with a <see cref="MemberInfo"/>.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="IConnectableHost"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectableHost"/> must be instantiated with a <see cref="MemberInfo"/>.
    /// </returns>
    public static bool MustHostMember(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }

      // The host's runtime type alone decides the answer, so two hosts of the same class always
      // agree.
      return ConnectableHelperx.MustHostMember(connectableHost.GetType());
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="Type"/> must be instantiated with a <see cref="MemberInfo"/>.
    /// </summary>
    /// <param name="connectableType">
    /// The <see cref="Type"/> of <see cref="IConnectable"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectable"/> type must be instantiated with a <see cref="MemberInfo"/>.
    /// </returns>
    public static bool MustHostMember(Type connectableType)
    {
      if (connectableType == null)
      {
        throw new ArgumentNullException("connectableType");
      }

      // Reads MustHostMember from the design info; the base ConnectableHostDesignInfo answers
      // false, while the method and properties variants answer true.
      return ConnectableHelperx.GetDesigner(connectableType).MustHostMember;
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="IConnectableHost"/> can be renamed on a <see cref="ConnectionBlockHost"/>.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="IConnectableHost"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectableHost"/> can be renamed on a <see cref="ConnectionBlockHost"/>.
    /// </returns>
    public static bool CanRenameInstance(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }

      return ConnectableHelperx.CanRenameInstance(connectableHost.GetType());
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="Type"/> can be renamed on a <see cref="ConnectionBlockHost"/>.
    /// </summary>
    /// <param name="connectableType">
    /// The <see cref="Type"/> of <see cref="IConnectable"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectable"/> type can be renamed on a <see cref="ConnectionBlockHost"/>.
    /// </returns>
    public static bool CanRenameInstance(Type connectableType)
    {
      if (connectableType == null)
      {
        throw new ArgumentNullException("connectableType");
      }

      // The base design info answers true here, and neither of its subclasses in these files
      // overrides it.
      return ConnectableHelperx.GetDesigner(connectableType).CanRenameInstance;
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="IConnectableHost"/> alwaysexecute disregarding their output blocks.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="IConnectableHost"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectableHost"/> must execute disregarding their output blocks.
    /// </returns>
    public static bool AlwaysExecutes(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }
      return ConnectableHelperx.AlwaysExecutes(connectableHost.GetType());
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="Type"/> alwaysexecute disregarding their output blocks.
    /// </summary>
    /// <param name="connectableType">
    /// The <see cref="Type"/> of <see cref="IConnectable"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectable"/> type must execute disregarding their output blocks.
    /// </returns> 
    public static bool AlwaysExecutes(Type connectableType)
    {
      if (connectableType == null)
      {
        throw new ArgumentNullException("connectableType");
      }

      // AlwaysExecutes is false in the base design info, and neither subclass changes it.
      return ConnectableHelperx.GetDesigner(connectableType).AlwaysExecutes;
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="IConnectableHost"/> allow show keys always disregarding control's IConnectableInspector info.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="IConnectableHost"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectableHost"/> allow show keys when referenced by on other <see cref="IConnectables"/>.
    /// </returns> 
    public static bool AllowShowKeys(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }
      return ConnectableHelperx.AllowShowKeys(connectableHost.GetType());
    }

    /// <summary>
    /// Indicates whether instances of the specified <see cref="Type"/> allow show keys always disregarding control's IConnectableInspector info.
    /// </summary>
    /// <param name="connectableType">
    /// The <see cref="Type"/> of <see cref="IConnectable"/> to check.
    /// </param>
    /// <returns>
    /// Whether instances of the specified <see cref="IConnectable"/> allow show keys when referenced by on other <see cref="IConnectables"/>.
    /// </returns>
    public static bool AllowShowKeys(Type connectableType)
    {
      if (connectableType == null)
      {
        throw new ArgumentNullException("connectableType");
      }

      // AllowShowKeys is true in the base design info, and neither subclass changes it.
      return ConnectableHelperx.GetDesigner(connectableType).AllowShowKeys;
    }

    /// <summary>
    /// Retrieve the <see cref="RaltaRix.Automation.ConnectionBlockColor" /> color to associate with the given <see cref="IConnectableHost"/>.
    /// </summary>
    /// <param name="connectableHost">The <see cref="IConnectableHost"/> object for which to retrieve the color.</param>
    /// <remarks>This type currently looks for the <see cref="RaltaRix.Automation.ConnectionBlockColorAttribute" /> on the <see cref="IConnectableHost.InstanceType" />.</remarks>
    public static ConnectionBlockColor GetConnectionBlockColor(IConnectableHost connectableHost)
    {
      if (connectableHost == null)
      {
        throw new ArgumentNullException("connectableHost");
      }
      // The color comes from InstanceType, the hosted type, so it can differ from the host class
      // that the design info flags are read from.
      Type type = connectableHost.InstanceType;
      // A null InstanceType skips the attribute lookup and leads to the default color rather than
      // an exception; passing true makes attributes declared on base classes of InstanceType count
      // as well.
      System.Collections.Generic.IEnumerable<ConnectionBlockColorAttribute> enumerable = (type != null) ? System.Reflection.CustomAttributeExtensions.GetCustomAttributes<ConnectionBlockColorAttribute>(type, true) : null;
      // When several attributes apply, FirstOrDefault takes whichever one reflection returns
      // first, and an empty sequence gives null.
      ConnectionBlockColorAttribute colorTypeAttribute = ((enumerable != null) ? System.Linq.Enumerable.FirstOrDefault<ConnectionBlockColorAttribute>(enumerable) : null);
      if (colorTypeAttribute == null)
      {
        // default(ConnectionBlockColor) is the zero value of that type, returned whenever no color
        // attribute is present.
        return default(ConnectionBlockColor);
      }
      return colorTypeAttribute.ColorType;
    }
  }
}
