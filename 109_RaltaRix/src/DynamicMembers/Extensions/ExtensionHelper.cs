/*
 * Static access point to extension services taken from a dependency-injection container.
 * Initialize must run first; it caches whichever of IExtensionService, IExtensionTypeService and
 * IMemberService the container supplies. Every other method treats a missing service as meaning no
 * extensions. GetExtensionTypes and GetMembers list extension types and their public instance
 * members, and GetExtensions returns the extension objects. GetInstance decides which object
 * actually declares a given member: the instance itself, or one of its extensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Automation;
using RaltaRix.Reflection;
using Torrovio.Shared;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.DynamicMembers.Extensions
{
  /// <summary>
  /// Contains extension helper methods.
  /// </summary>
  public static class ExtensionHelper
  {
    /// <summary>
    /// Cached once by Initialize; each field may stay null when the container cannot supply the
    /// service.
    /// </summary>
    private static IExtensionService mExtensionService;
    private static IExtensionTypeService mExtensionTypeService;
    private static IMemberService mMemberService;
    /// <summary>
    /// Once true, VerifyInitialized skips its service checks.
    /// </summary>
    private static bool mInitialized;

    /// <summary>
    /// This method must be called early on in the application startup. Called by
    /// both AA and studio.
    /// </summary>
    /// <param name="diContainer"></param>
    public static void Initialize(IDIContainer diContainer)
    {
      if (diContainer == null)
      { throw new ArgumentNullException("diContainer"); }

      //extension service & type may or may not be registered/available
      mExtensionService = diContainer.TryGetInstance<IExtensionService>();
      mExtensionTypeService = diContainer.TryGetInstance<IExtensionTypeService>();
      mMemberService = diContainer.TryGetInstance<IMemberService>();
      mInitialized = true;
    }

    /// <summary>
    /// Provided an instance get its extension types.
    /// </summary>
    public static Type[] GetExtensionTypes(Object instance)
    {
      var component = instance as IComponent;
      // A non-component or unsited component has no extension types. This check runs before
      // VerifyInitialized, so it returns an empty array even before Initialize.
      if(component?.Site == null)
      { return new Type[0]; }
      VerifyInitialized();
      if(mExtensionTypeService == null)
      { return new Type[0]; }
      return mExtensionTypeService.GetExtensionTypes(component);
    }

    /// <summary>
    /// Given an instance get members. Returns empty list if instance does not have extensions.
    /// </summary>
    public static IEnumerable<MemberInfo> GetMembers(Object instance, MemberTypes memberType)
    {
      // Only property, method and event kinds are collected; any other MemberTypes value yields an
      // empty list. Unlike GetExtensionTypes, unsited components are not filtered out here.
      VerifyInitialized();
      List<MemberInfo> members = new List<MemberInfo>();
      if(mExtensionTypeService != null)
      {
        var component = instance as IComponent;
        if (component != null)
        {
          foreach (var type in mExtensionTypeService.GetExtensionTypes(component))
          {
            if (memberType == MemberTypes.Property)
            { members.AddRange(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)); }
            else if (memberType == MemberTypes.Method)
            { members.AddRange(type.GetMethods(BindingFlags.Public | BindingFlags.Instance)); }
            else if (memberType == MemberTypes.Event)
            { members.AddRange(type.GetEvents(BindingFlags.Public | BindingFlags.Instance)); }
          }
        }
      }
      return members;
    }

    /// <summary>
    /// Utility method to get extensions. Will return null if
    /// instance does not have extensions.
    /// </summary>
    public static Object[/* */] GetExtensions(Object instance)
    {
      // A null instance returns null before the initialization check. A non-component is traced as
      // an error and returns null, and a missing IExtensionService also gives null.
      if (instance == null)
      {
        return null;
      }

      VerifyInitialized();
      IComponent component = instance as IComponent;
      if (component == null)
      {
        Diagnostic.TraceError(TraceCategory.EXTENSIONS, "ExtensionHelper.GetExtensions() - instance is not an IComponent");
        return null;
      }
      return mExtensionService?.GetExtensions(component);
    }

    /// <summary>
    /// Provide an instance and member info, attempt to get the instance
    /// that declares the member info provided.
    /// </summary>
    public static object GetInstance(this object instance, MemberInfo memberInfo)
    {
      VerifyInitialized();
      // The checks below run in order and the first match wins; only a full miss reaches the
      // exception at the end.
      if (instance == null)
      { return instance; }

      if (memberInfo == null)
      { throw new ArgumentNullException("memberInfo"); }

      // Members implementing this interface, such as DynamicPropertyInfo, are served by the
      // instance itself, so no declaring-type lookup is needed.
      if (memberInfo is Torrovio.RaltaRix.ITorrovioMember)
      {
        return instance;
      }

      if (memberInfo.DeclaringType == null)
      {
        Diagnostic.TraceError(TraceCategory.EXTENSIONS, "ExtensionHelper.GetInstance() - memberInfo.DeclaringType is null.");
        return instance;
      }

      if (typeof(RaltaRix.Design.TypeProxy).IsAssignableFrom(memberInfo.DeclaringType))
      {
        // 
        // note: hack to support member info that is a 'TypeProxy'
        //   A TypeProxy is used when we need to connect an instance
        //   of the component editor for a specific type. Thanks to
        //   The AA arch... Connecting is actually disabled in the editors,
        //   so allowing the connect of the instance rather than the editor
        //   itself does not impact functionality.
        //
        return instance;
      }

      // Check if we can see the member directly. If so, return
      // instance.
      if (memberInfo.DeclaringType.IsInstanceOfType(instance))
      {
        return instance;
      }

      // Extension methods are treated as belonging to the instance they extend.
      if (IsExtension(memberInfo))
      {
        return instance;
      }

      // Matching is by exact runtime type only, so an extension whose type derives from the
      // declaring type is not matched.
      object[] extensions = GetExtensions(instance);      
      if (extensions != null)
      {
        foreach (Object extension in extensions)
            {
                Type type = extension.GetType();
                if (memberInfo.DeclaringType == type)
                {
                    return (extension);
                }
            }
        }

        // Use the MemberService to try to find a match.
        if (mMemberService != null)
      {
        // The member service looks the member up by name and kind on the instance, and only the
        // first result is compared with a prototype of the requested member. First throws
        // InvalidOperationException when the lookup returns nothing.
        MemberPrototype memberPrototype = new MemberPrototype(memberInfo);

        var members = mMemberService.GetMember(memberInfo.Name, memberInfo.MemberType, instance);
        MemberInfo member = members.First();

        // In memberPrototype we compare the method return type and method parameter types to compare. This
        // is not actually the best compare because certain UI's like NIWinFormsCotnrolUI and NIControlUI return " "
        // as their method return types but this <used to> work because the connection string is pretty generalized and does not contain 
        // the parameter type for connections & we use ComponentIdentity information to determine where the connection
        //  originally came from. Until this is fixed this compare won't be good for anything but the main methods of NI UI class tree.
        if (memberPrototype.Matches(member, true))
        {
          return instance;
        }
      }

      // Reached when no rule matched, including when the prototype comparison fails.
      throw new System.ApplicationException("Unable to resolve instance for Member. DeclaringType: " + memberInfo.DeclaringType.FullName);
    }

    /// <summary>
    /// Provided a member info determine if it's an extension.
    /// </summary>
    public static bool IsExtension(this MemberInfo memberInfo)
    {
      if (memberInfo == null)
      { throw new ArgumentNullException("memberInfo"); }

      // True for methods carrying ExtensionAttribute, such as GetInstance and IsExtension in this
      // class; inheritance is not considered.
      return memberInfo.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false);
    }

    private static void VerifyInitialized()
    {
      // Before Initialize both fields are still null, so the first check throws; after Initialize
      // the checks are skipped even if the services are null.
      if (mInitialized == true) { return; }
      if (mExtensionService == null)
      {
        throw new ApplicationException("ExtensionHelper has not been initialized IExtensionService");
      }
      if (mExtensionTypeService == null)
      {
        throw new ApplicationException("ExtensionHelper has not been initialized: IExtensionTypeService");
      }
    }
  }
}
