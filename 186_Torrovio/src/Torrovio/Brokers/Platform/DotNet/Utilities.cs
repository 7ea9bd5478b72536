/*
 * Provides static helpers for the .NET broker. They turn metadata tokens into members of loaded
 * assemblies and convert objects to and from numeric ids through ManagedObjectIdResolution. They
 * also read a property's value given its setter name, compare values while tolerating null, read
 * window class names, format HWNDs, and escape braces for format strings. The only shared state is
 * a cache of each assembly's modules, keyed by name and guarded by sLock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using RaltaRix.Interop;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Class to provide utility static methods
    /// </summary>
    public static class Utilities
    {
        #region static fields

        private const string ClassName = nameof(Utilities);

        /// <summary>
        /// Only GetMethodForMetadataToken takes this lock, and it holds it around its GetModules
        /// call, which does not lock on its own.
        /// </summary>
        private static object sLock = new object();

        /// <summary>
        /// The key is the assembly name exactly as passed in, with case-sensitive lookup. Entries
        /// are never removed.
        /// </summary>
        private static Dictionary<string, List<System.Reflection.Module>> sAssemblyNameToModules =
            new Dictionary<string, List<System.Reflection.Module>>();

        #endregion static fields

        #region public static methods

        /// <summary>
        ///     Returns the method member info instance for the specified metadata token in the given assembly
        /// </summary>
        /// <param name="metadataToken">The metadata token to resolve</param>
        /// <param name="assemblyName">The assembly name</param>
        /// <returns>The resolved method member info instance</returns>
        public static MemberInfo GetMethodForMetadataToken(uint metadataToken, string assemblyName)
        {
            lock (sLock)
            {
                MemberInfo method = null;
                // A null result means no loaded assembly has this name, and the method then
                // returns null.
                List<Module> modules = GetModules(assemblyName);
                if(modules != null)
                {
                    foreach(Module module in modules)
                    {
                        // The unsigned token is reinterpreted as an int. The first module that
                        // resolves it wins.
                        method = module.ResolveMember((int)metadataToken);
                        if(method != null)
                        {
                            break;
                        }
                    }
                }

                return method;
            }
        }

        /// <summary>
        /// Returns the process specific object id for the given object.
        /// Note that it is possible for two objects to have the same ObjectId as
        /// though only one exists. This can happen when objects have been garbage
        /// collected and the address space is reused equalling the out-of-process
        /// registered object. In this case, only the out-of-process object is visible
        /// and the local one considered dead/invalid.
        /// </summary>
        /// <param name="o">The object to request the objectId from</param>
        /// <returns>A process-specific objectId</returns>
        public static IntPtr GetObjectIdForObject(Object o)
        {
            const string MethodName = ClassName + ".GetObjectIdForObject";

            IntPtr objectId = IntPtr.Zero;
            try
            {
                // Any failure is logged and IntPtr.Zero is returned, so callers must treat zero as
                // "no id".
                objectId = ManagedObjectIdResolution.GetAddress(o);
            }
            catch(Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                    $"{MethodName}: {ex.GetType().Name} - {ex.Message}");
            }

            return objectId;
        }

        /// <summary>
        /// Obtains the Object associated with the given ObjectId
        /// </summary>
        /// <param name="objectId">The ObjectId to resolve to an Object instance</param>
        /// <returns>The Object associated with the given ObjectId</returns>
        public static Object GetObjectForObjectId(ulong objectId)
        {
            const string MethodName = ClassName + ".GetObjectForObjectId";

            Object resolvedObject = null;

            try
            {
                IntPtr address;
                // On a 32-bit process only the low 32 bits of the id are used. On a 64-bit process
                // the full value is reinterpreted as a signed long.
                if(IntPtr.Size == 4)
                {
                    address = new IntPtr((uint)objectId);
                }
                else
                {
                    address = new IntPtr(((long)objectId));
                }

                resolvedObject = ManagedObjectIdResolution.GetInstance<object>(address);
            }
            catch(Exception ex)
            {
                // A failed lookup is logged and gives null, so callers cannot tell an unknown id
                // from a failure.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                    $"{MethodName}: {ex.GetType().Name} - {ex.Message}");
            }

            return resolvedObject;
        }

        /// <summary>
        /// If the string possibleSetMethodName starts with 'set_', and the get method
        /// of the property has the same name, then the results of the get method
        /// will be sent back as propertyValue, otherwise the results of
        /// propertyValue will be null and wasSetMehod will be false. The method
        /// will return false if the method cannot be located by possibleSetMethodName.
        /// This is a convention by which we are able to provide some info about
        /// property changes which use path to method rather than property name
        /// in it's description.
        /// </summary>
        /// <remarks>
        /// One of the reasons for needing this posibility is because we cannot
        /// replicate the environment in which the English version of the 2005
        /// .NET raises the PropertyChanged event, whereas the Japanese
        /// native .NET version of the same control does raise the correct
        /// argument for it
        /// </remarks>
        /// <param name="control">The owner of the method</param>
        /// <param name="possibleSetMethodName">The name of the method</param>
        /// <param name="wasSetMethod">Whether the set/get property method pair conditions were met</param>
        /// <param name="propertyInfo">The property info of the property that is being changed</param>
        /// <returns>The value of the property</returns>
        public static object TryGetPropertyValueForAssociatedSetter(
            object control, string possibleSetMethodName, out bool wasSetMethod, out PropertyInfo propertyInfo)
        {
            const string MethodName = ClassName + ".TryGetPropertyValueForAssociatedSetter";

            // The outputs are cleared before any test, so every early return leaves wasSetMethod
            // false and propertyInfo null.
            wasSetMethod = false;
            propertyInfo = null;

            if(!possibleSetMethodName.StartsWith("set_"))
            {
                return null;
            }

            // This looks up a public method with the exact name on the control's runtime type.
            MethodInfo method = control.GetType().GetMethod(possibleSetMethodName);
            if(method == null)
            {
                return null;
            }
            // Removing the four-character prefix gives the property name, for example set_Text
            // becomes Text.
            string propertyName = possibleSetMethodName.Substring(4);
            PropertyInfo property = method.DeclaringType.GetProperty(propertyName);

            if(property != null)
            {
                // OK, we have a property set method...
                MethodInfo[] accessors = property.GetAccessors();
                // GetAccessors with no arguments returns only public accessors. The first one with
                // a non-void return type is taken as the getter and invoked with no arguments, so
                // the current value is returned. Without a public getter, the result is null and
                // wasSetMethod stays false.
                foreach(MethodInfo accessor in accessors)
                {
                    if(accessor.ReturnType != typeof(void))
                    {
                        // ...and we have a property get method that doesn't return void...
                        propertyInfo = property;
                        wasSetMethod = true;
                        return accessor.Invoke(control, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The framework broker should compare new and oldvalues provided by hosted control invoke events.
        /// The values may or may not be primitive types that implement value equality.
        /// If this is the the case the Equals method provided by the framework should be used
        /// to determine inequality.
        /// </summary>
        /// <remarks>
        /// This method uses virtual methods which is why the pattern of 2 if statements was used
        /// </remarks>
        /// <param name="value1">The first value to compare</param>
        /// <param name="value2">The second value to compare</param>
        /// <returns>True if they are equal, false otherwise</returns>
        public static bool AreEqual(Object value1, Object value2)
        {
            if(value1 == null && value2 == null)
            {
                return true;
            }
            // With value1 set, its own Equals decides. Otherwise value2 is not null, and
            // value2.Equals(null) decides, so each type's Equals override is respected whichever
            // argument is null.
            if(value1 != null)
            {
                return value1.Equals(value2);
            }
            // value1 is null but value2 is not
            return value2.Equals(value1);
        }

        /// <summary>
        /// Passes 255 as the maximum into a 256-character buffer. A zero return from
        /// User.GetClassName gives an empty string rather than a partial buffer.
        /// </summary>
        public static string GetClassName(IntPtr hwnd)
        {
            StringBuilder className = new StringBuilder(256);

            var chars = User.GetClassName(hwnd, className, 255);
            if(chars == 0)
            {
                return string.Empty;
            }
            else
            {
                return className.ToString();
            }
        }

        /// <summary>
        /// Formats the handle as eight uppercase hex digits, for example 0x1A2B becomes
        /// HWND:00001A2B.
        /// </summary>
        public static string HwndToString(IntPtr hwnd)
        {
            return string.Format("HWND:{0:X8}", hwnd.ToInt32());
        }

        /// <summary>
        /// Make a string safe to use in string.Format
        /// If the given string contains formatting characters, then it must be fixed
        /// otherwise an exception will be thrown when the broker tries to log something.
        /// This typically happens with invoke event params which are in the form { pointer, pointer }
        /// </summary>
        /// <param name="unsafeString">The string that isn't safe to use in string.Format</param>
        /// <returns>Fixed string that can be safely used in string.Format</returns>
        public static string SafeFormatString(string unsafeString)
        {
            // Doubling the braces makes them literal, for example { a, b } becomes {{ a, b }}.
            // Null and empty strings are returned unchanged.
            if(!String.IsNullOrEmpty(unsafeString))
            {
                return unsafeString.Replace("{", "{{").Replace("}", "}}");
            }

            return unsafeString;
        }

        #endregion public static methods

        #region private static methods

        /// <summary>
        ///     Returns the module for the given assembly
        /// </summary>
        /// <param name="assemblyName">The name of the assembly</param>
        /// <returns>The module</returns>
        private static List<Module> GetModules(string assemblyName)
        {
            // A cache hit returns the same list instance each time. A miss is not cached, so an
            // assembly loaded later can still be found.
            if(sAssemblyNameToModules.ContainsKey(assemblyName))
            {
                return sAssemblyNameToModules[assemblyName];
            }

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach(Assembly assembly in assemblies)
            {
                // The name match ignores case, and the first loaded assembly that matches is
                // cached under the name the caller used.
                if(String.Equals(assembly.GetName().Name, assemblyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    List<Module> modules = new List<Module>();
                    sAssemblyNameToModules[assemblyName] = modules;
                    modules.AddRange(assembly.GetModules());

                    return modules;
                }
            }

            return null;
        }

        #endregion private static methods
    }

}
