/*
 * Maps C# keyword type names, their one-dimensional arrays and void to runtime types, and back
 * again. The static constructor fills the keyword table by hand and builds the full-name table and
 * the type list from its values, so all three always hold the same types. The public methods test
 * types or names against these tables, turn a keyword into a Type or into a full CLR name, and
 * produce a C#-style name for a Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.CSharp;

using System.CodeDom;

using RaltaRix.Utils;

namespace RaltaRix.TypeManagement
{
    public static class BuiltinTypeHelper
    {
        #region //*-- Members --*//

        /// <summary>
        /// Keyword to Type, e.g. "int" to Int32 and "int[]" to Int32[].
        /// </summary>
        private static Dictionary<string, Type> mBuiltinTypeNames;

        /// <summary>
        /// Full CLR name to Type, e.g. "System.Int32" or "System.Int32[]".
        /// </summary>
        private static readonly Dictionary<string, Type> mBuiltinTypeFullNames;

        private static readonly List<Type> mBuiltinTypes;

        #endregion //*-- Members --*//

        #region Constants

        private const string SYSTEM_NAMESPACE = "System";

        #endregion

        static BuiltinTypeHelper()
        {
            mBuiltinTypeNames = new Dictionary<string, Type>
            {
                {"bool", typeof(bool)},
                {"byte", typeof(byte)},
                {"sbyte", typeof(sbyte)},
                {"char", typeof(char)},
                {"decimal", typeof(decimal)},
                {"double", typeof(double)},
                {"float", typeof(float)},
                {"int", typeof(int)},
                {"uint", typeof(uint)},
                {"long", typeof(long)},
                {"ulong", typeof(ulong)},
                {"object", typeof(object)},
                {"short", typeof(short)},
                {"ushort", typeof(ushort)},
                {"string", typeof(string)},
                {"bool[]", typeof(bool[])},
                {"byte[]", typeof(byte[])},
                {"sbyte[]", typeof(sbyte[])},
                {"char[]", typeof(char[])},
                {"decimal[]", typeof(decimal[])},
                {"double[]", typeof(double[])},
                {"float[]", typeof(float[])},
                {"int[]", typeof(int[])},
                {"uint[]", typeof(uint[])},
                {"long[]", typeof(long[])},
                {"ulong[]", typeof(ulong[])},
                {"object[]", typeof(Object[])},
                {"short[]", typeof(short[])},
                {"ushort[]", typeof(ushort[])},
                {"string[]", typeof(string[])},
                {"void", typeof(void)}
            };

            mBuiltinTypeFullNames = new Dictionary<string, Type>();
            mBuiltinTypes = new List<Type>();
            // Each Type occurs once among the keyword values, so adding by FullName never meets a
            // duplicate key.
            mBuiltinTypeNames.Values.ToList().ForEach(
                t =>
                    {
                        mBuiltinTypeFullNames.Add(t.FullName, t);
                        mBuiltinTypes.Add(t);
                    }
                );
        }

        /// <summary>
        /// excludeTypes makes listed types count as non-builtin, e.g. typeof(string) with
        /// excludeTypes holding typeof(string) gives false.
        /// </summary>
        public static bool IsBuiltInType(Type type, IEnumerable<Type> excludeTypes = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (excludeTypes != null && excludeTypes.Contains(type))
            {
                return false;
            }

            return mBuiltinTypes.Contains(type);
        }

        /// <summary>
        /// Accepts either form, "int" or "System.Int32"; matching is case-sensitive.
        /// </summary>
        public static bool IsBuiltInTypeName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }
            return mBuiltinTypeFullNames.ContainsKey(typeName) || mBuiltinTypeNames.ContainsKey(typeName);
        }

        /// <summary>
        /// Only keyword names are looked up: "System.Int32" and unknown names give null.
        /// </summary>
        public static Type GetBuiltinType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }
            Type t;
            mBuiltinTypeNames.TryGetValue(typeName, out t);
            return t;
        }

        public static string GetBuiltinTypeName(Type type)
        {
            if (null == type)
            {
                throw new ArgumentNullException("type");
            }
            // Generic types and types outside the System namespace are named by
            // GetTypeResolutionFriendlyName. Non-generic System types go through the C# code
            // provider, which gives the keyword for aliased types ("int" for Int32) and the full
            // name otherwise, e.g. "System.DateTime".
            if (type.Namespace != SYSTEM_NAMESPACE || type.IsGenericType)
            {
                return Utils.Extensions.TypeExtensions.GetTypeResolutionFriendlyName(type);
            }
            else
            {
                using (var provider = new CSharpCodeProvider())
                {
                    var typeReference = new CodeTypeReference(type);
                    string name = provider.GetTypeOutput(typeReference);
                    return name;
                }
            }
        }

        /// <summary>
        /// Example: "int" resolves to typeof(int), whose entry in the full-name table has the key
        /// "System.Int32"; full names and unknown names are returned unchanged.
        /// </summary>
        public static string GetFullTypeName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }
            Type t = GetBuiltinType(typeName);
            if (null == t)
            {
                return typeName;
            }

            // First always finds a match, because both tables are built from the same types.
            return mBuiltinTypeFullNames.Where(n => n.Value == t).First().Key;
        }
    }
}
