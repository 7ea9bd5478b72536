/*
 * Static helpers used by the .NET broker. They resolve a metadata token to a member of a named
 * loaded assembly and convert between objects and the numeric ids of ManagedObjectIdResolution.
 * They also read a property through the name of its setter, compare two values while tolerating
 * null, and format window class names, window handles and format strings. Only the metadata lookup
 * keeps state: a cache from assembly name to module list, guarded by sLock. The id conversions
 * trace failures and return IntPtr.Zero or null rather than throwing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Interop.External;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
  /// <summary>
  /// General purpose utility class.
  /// </summary>
  public static class Utilities
  {
    #region Fields

    private static readonly string ClassName = "Utilities";

    private static object sLock = new object();
    /// <summary>
    /// Filled only when GetModules finds the assembly, so a name not yet loaded is searched again
    /// on every call. Keys are the names as passed, so names differing only in case get separate
    /// entries.
    /// </summary>
    private static Dictionary<string, List<System.Reflection.Module>> sAssemblyNameToModules =
                           new Dictionary<string, List<System.Reflection.Module>>();

    #endregion

    #region Public Members

    /// <summary>
    /// For a given assemblyName and metadataToken, uses .net reflection
    /// to find the associated member info (for a method) or null.
    /// </summary>
    public static MemberInfo GetMethodForMetadataToken(uint metadataToken, string assemblyName)
    {
      lock (sLock)
      {
        MemberInfo memberInfo = null;

        List<Module> modules = GetModules(assemblyName);
        if (modules != null)
        {
          foreach (System.Reflection.Module m in modules)
          {
            // Each module is asked in turn and the first non-null member wins. The uint is cast to
            // int for ResolveMember, and any exception it throws is not caught here.
            memberInfo = m.ResolveMember((int)metadataToken);
            if (memberInfo != null) { break; }
          }
        }

        // Null when the assembly is not loaded or when no module resolves the token.
        return memberInfo;
      }
    }

    /// <summary>
    /// Ask the object resolution service for an object's unique id.
    /// </summary>
    /// <param name="o">object who's id is to be returned</param>
    public static IntPtr GetObjectIdForObject(object o)
    {
      string methodName = ClassName + ".GetObjectIdForObject";

      IntPtr id = IntPtr.Zero;
      try
      {
        id = ManagedObjectIdResolution.GetAddress(o);
      }
      catch (Exception exception)
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": " + exception.GetType().Name + " - " + exception.Message);
      }
      
      return id;
    }

    /// <summary>
    /// Ask the object resolution service for an object reference.
    /// </summary>
    /// <param name="objectId">objectId (pointer) for requested object</param>
    public static object GetObjectForObjectId(UInt64 objectId)
    {
      string methodName = ClassName + ".GetObjectForObjectId";
      object o = null;
      try
      {
        IntPtr idToUse;
        // A 32-bit process keeps only the low 32 bits of the id: 0x100000010 becomes 0x10.
        if(IntPtr.Size == 4)
        {
          idToUse = new IntPtr((long)(uint)objectId);
        }
        else
        {
          idToUse = new IntPtr((long)objectId);
        }

        o = ManagedObjectIdResolution.GetInstance<object>(idToUse);
      }
      catch (Exception exception)
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": " + exception.GetType().Name + " - " + exception.Message);
      }
      return o;
    }

    /// <summary>
    /// Given a name such as set_Text, finds that public method on the control's type, then the Text
    /// property on the type that declares it, and returns the value of its getter (the public
    /// accessor with a non-void return). wasSetMethod and propertyInfo are set only when that
    /// getter is invoked; otherwise they stay false and null, and null is returned.
    /// </summary>
    public static object TryGetPropertyValueForAssociatedSetter(object control, string possibleSetMethodName, out bool wasSetMethod, out PropertyInfo propertyInfo)
    {
      wasSetMethod = false;
      propertyInfo = null;

      if (!possibleSetMethodName.StartsWith("set_")) { return null; }

      MethodInfo methodInfo = control.GetType().GetMethod(possibleSetMethodName);
      if (methodInfo == null) { return null; }
      string propertyName = possibleSetMethodName.Substring(4);
      PropertyInfo p = methodInfo.DeclaringType.GetProperty(propertyName);
      if (p != null)
      {
        MethodInfo[] ms = p.GetAccessors();
        foreach (MethodInfo m in ms)
        {
          if (m.ReturnType != typeof(void))
          {
            propertyInfo = p;
            wasSetMethod = true;
            return m.Invoke(control, null);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Used to safely compare two objects (i.e. do not just invoke object.Equals())
    /// </summary>
    public static bool AreEqual(Object value1, Object value2)
    {
      if (value1 == null && value2 == null) { return true; }
      if (value1 != null) { return value1.Equals(value2); }
      // When value1 is null and value2 is not, the answer comes from value2.Equals(null).
      return value2.Equals(value1);
    }

    /// <summary>
    /// Get windows class name from the specified window handle.
    /// </summary>
    /// <param name="hwnd">hwnd of the control/window for which class name to be fetched</param>
    public static string GetClassName(IntPtr hwnd)
    {
      StringBuilder sourceControlClass = new StringBuilder(256);
      // The buffer holds 256 characters and at most 255 are requested. A zero return means the
      // call failed, and an empty string is returned.
      if (User.GetClassName(hwnd, sourceControlClass, 255) == 0)
        return String.Empty;

      return sourceControlClass.ToString();
    }

    /// <summary>
    /// Get the string representation of a window handle.
    /// e.g. HWND:001DF402
    /// </summary>
    /// <param name="hwnd">The window handle</param>
    /// <returns>The formatted string representation of a window handle</returns>
    public static string HwndToString(IntPtr hwnd)
    {
      return string.Format("HWND:{0:X8}", hwnd.ToInt32());
    }

    /// <summary>
    /// Escapes the braces so the string can safely be used as a format string.
    /// </summary>
    public static string SafeFormatString(string unsafeString)
    {
      // Doubles each brace so the text prints literally through string.Format: "a{0}" becomes
      // "a{{0}}". Null and empty strings are returned unchanged.
      return string.IsNullOrEmpty(unsafeString)
        ? unsafeString
        : unsafeString.Replace("{", "{{").Replace("}", "}}");
    }

    #endregion

    #region Private Members
    /// <summary>
    /// Callers must hold sLock, since this method reads and writes the shared cache without
    /// locking. The assembly name is matched case-insensitively against the loaded assemblies.
    /// </summary>
    private static List<Module> GetModules(string assemblyName)
    {
      if (sAssemblyNameToModules.ContainsKey(assemblyName))
      { return sAssemblyNameToModules[assemblyName]; }

      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

      foreach (Assembly a in assemblies)
      {
        if (string.Equals(a.GetName().Name, assemblyName, StringComparison.InvariantCultureIgnoreCase))
        {
          List<Module> modules = new List<Module>();
          sAssemblyNameToModules[assemblyName] = modules;
          modules.AddRange(a.GetModules());

          return modules;
        }
      }
      return null;
    }
    #endregion
  }
}
