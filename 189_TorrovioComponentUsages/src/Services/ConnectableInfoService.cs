/*
 * Reads the member details, instance name, instance unique id and member prototypes of a
 * connectable host block from either of two kinds of component. Each public accessor forwards to
 * GetInfo with its InfoType and casts the untyped result to the expected type. GetInfo reads named
 * metadata entries when given a ComponentTypeInfo that describes a ConnectableHost type. It reads
 * properties directly when given a live ConnectableHost, and throws ArgumentException for anything
 * else.
 */
using System;
using System.ComponentModel;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Component.Usages.Services
{
  /// <summary>
  /// Connectable information handling. 
  /// 
  /// Pre-condition: component type instanceof ConnectableHost
  /// </summary>
  [ServiceAttribute(typeof(IConnectableInfoService), ServiceType.Local, SupportedContainers.Studio)]
  public class ConnectableInfoService : IConnectableInfoService
  {
    /// <summary>
    /// Gets the method details of a Connectable host component. The method returns the detailed name of the RaltaRix
    /// component, typically the dynamic method with signature.
    /// </summary>
    /// <param name="connectableHostComp">Component instanceOf ConnectableHost.</param>
    /// <returns>detailed name of the connectable host component.</returns>
    public string GetMemberDetails(IComponent connectableHostComp)
    {
      // A null result from GetInfo casts to a null string.
      return (string)GetInfo(connectableHostComp, InfoType.MemberDetails);
    }

    /// <summary>
    /// Gets the Instance Name of the component 
    /// </summary>
    /// <param name="connectableHostComp">Component instanceOf ConnectableHost.</param>
    /// <returns>Instance Name of the component</returns>
    public string GetInstanceName(IComponent connectableHostComp)
    {
      return (string)GetInfo(connectableHostComp, InfoType.InstanceName);
    }

    /// <summary>
    /// Gets the instance identifier based on the connectable host component.
    /// </summary>
    /// <param name="connectableHostComp">Component instanceOf ConnectableHost.</param>
    /// <returns>instance identifier based on the connectable host component.</returns>
    public ComponentIdentity GetInstanceUniqueId(IComponent connectableHostComp)
    {
      return (ComponentIdentity)GetInfo(connectableHostComp, InfoType.InstanceUniqueId);
    }

    /// <summary>
    /// Gets MethodPrototype of the connectable host component 
    /// </summary>
    /// <param name="connectableHostComp">Component instanceOf ConnectableHost.</param>
    /// <returns>MethodPrototype of the component</returns>
    public MemberPrototypeCollection GetMemberPrototype(IComponent connectableHostComp)
    {
      return (MemberPrototypeCollection) GetInfo(connectableHostComp, InfoType.MemberPrototype);
    }

    /// <summary>
    /// Null input throws ArgumentNullException before either type check.
    /// </summary>
    private object GetInfo(IComponent connectableHostComp, InfoType infoType)
    {
      if (connectableHostComp == null)
      {
        throw new ArgumentNullException(nameof(connectableHostComp));
      }

      // ComponentTypeInfo is tested first, so a type description is answered from its extended
      // metadata. The instance name is read from the ComponentName entry, and the other three
      // values come from entries named after the values themselves.
      if (connectableHostComp is ComponentTypeInfo compTypeInfo)
      {
        var type = compTypeInfo.Type;
        // The described type must be assignable to ConnectableHost, otherwise ArgumentException is
        // thrown.
        if (!typeof(ConnectableHost).IsAssignableFrom(type))
        {
          throw new ArgumentException(
            $"{nameof(ConnectableInfoService)}.{nameof(GetInstanceUniqueId)}: Component is not a ConnectableHost");
        }

        switch (infoType)
        {
          case InfoType.MemberDetails:
            return compTypeInfo.GetExtendedMetaData("MemberDetails");
          case InfoType.InstanceName:
            return compTypeInfo.GetExtendedMetaData("ComponentName");
          case InfoType.InstanceUniqueId:
            return compTypeInfo.GetExtendedMetaData("InstanceUniqueId");
          case InfoType.MemberPrototype:
            return compTypeInfo.GetExtendedMetaData("MemberPrototypes");
          default:
            // An InfoType outside the four handled values throws ArgumentException in both
            // branches.
            throw new ArgumentException($"{nameof(ConnectableInfoService)}.{nameof(GetInfo)}: Invalid enum value - {infoType}");
        }
      }

      // A live ConnectableHost supplies the same four values from its own properties.
      if (connectableHostComp is ConnectableHost connectable)
      {
        switch (infoType)
        {
          case InfoType.MemberDetails:
            return connectable.MemberDetails;
          case InfoType.InstanceName:
            return connectable.InstanceName;
          case InfoType.InstanceUniqueId:
            return connectable.InstanceUniqueId;
          case InfoType.MemberPrototype:
            return connectable.MemberPrototypes;
          default:
            throw new ArgumentException($"{nameof(ConnectableInfoService)}.{nameof(GetInfo)}: Invalid enum value - {infoType}");
        }
      }

      // A component that is neither a ComponentTypeInfo nor a ConnectableHost is rejected with
      // ArgumentException.
      throw new ArgumentException(
        $"{nameof(ConnectableInfoService)}.{nameof(GetInstanceUniqueId)}: Component is not a ComponentTypeInfo or ConnectableHost");
    }
  }
}
