/*
 * Resolves types and assemblies by name through two process-wide caches, and provides string
 * helpers for assembly-qualified type names. GetType first gets the assembly from GetAssembly,
 * which caches each successfully loaded assembly under the exact name string. It then looks the
 * type up in a per-assembly dictionary that remembers both found and missing types. Each cache has
 * its own lock, so the two can be filled from several threads. The name helpers split and join the
 * 'type, assembly' form and recognise dynamic assemblies by the category prefix of their name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using RaltaRix.Design;
using RaltaRix.Utils;

namespace RaltaRix.TypeManagement
{
	/// <summary>
	/// Type resolution helper.
	/// </summary>
	public static class TypeResolutionHelper
	{

		#region Private variables and methods
		
		/// <summary>
		/// Keyed by the exact string passed in, so two spellings of the same assembly name are
		/// loaded and cached separately.
		/// </summary>
		private static Dictionary<string, Assembly> mAssemblyFromAssemblyName = new Dictionary<string, Assembly>( 10 );
		

		/// <summary>
		/// Type dictionary with Key = Assembly, Value = Type dictionary with Key = TypeName, Value = Type.
		/// </summary>
		private static Dictionary<Assembly, Dictionary<string, Type>> mTypesFromAssembly = new Dictionary<Assembly, Dictionary<string, Type>>(10);

		private static object mAssemblyFromAssemblyNameLock = new object();
		private static object mTypesFromAssemblyLock = new object();

		/// <summary>
		/// Category prefixes that IsDynamicAssembly accepts; the match is case-sensitive.
		/// </summary>
		private static List<string> mDynamicAssemblyCompNames = new List<string>(new string[] {"ServiceClient", "Script", "BooleanExpression", "NumericExpression",
            "StringExpression", "XmlDocumentComponent"});

     #endregion

		#region Public methods
		/// <summary>
		/// Gets a type from the specified assembly name and type name.
		/// </summary>
		/// <param name="assemblyName">Name of the assembly.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="throwOnAssemblyError">if set to <c>true</c> [throw on assembly error].</param>
		/// <param name="throwOnTypeError">if set to <c>true</c> [throw on type error].</param>
		/// <returns>The type instance. May be null if throwOnTypeError was false.</returns>
		public static Type GetType( string assemblyName, string typeName, bool throwOnAssemblyError, bool throwOnTypeError )
		{
			if (string.IsNullOrEmpty(assemblyName))
				throw new ArgumentNullException( "assemblyName" );

			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException( "typeName" );

			// Gets assembly from assembly name
			Assembly asm = GetAssembly( assemblyName, throwOnAssemblyError );
			// Null only when throwOnAssemblyError is false; otherwise GetAssembly has already
			// thrown.
			if (asm == null)	// Couldn't be loaded
				return null;

			// Type retrieval will succeed if we indicate we don't want to raise an exception
			// when the type was not found, but it will return null, then.
			Type type;
    
			// The whole lookup and fill runs under one lock, so two threads cannot build separate
			// dictionaries for the same assembly.
			lock (mTypesFromAssemblyLock)        
            {
				// Type dictionary for the assembly
				Dictionary<string, Type> typeFromTypeName;
				if (mTypesFromAssembly.ContainsKey( asm ))
				{
					typeFromTypeName = mTypesFromAssembly[ asm ];
				}
				else
				{
					// Each type from an executable assembly is normally requested twice, therefore we reserve some room from the start for 20 types.
					typeFromTypeName = new Dictionary<string, Type>(20);
					mTypesFromAssembly[ asm ] = typeFromTypeName; // Backlink type dictionary to the assembly.
				}

				// Gets type from typeName.
				if (typeFromTypeName.ContainsKey( typeName ))
				{
					type = typeFromTypeName[ typeName ];
				}
				else
				{
					// Get type from the specified assembly
					try
					{
						// Assembly.GetType(string) returns null for an unknown name; the catch
						// handles other failures, such as a malformed name.
						type = asm.GetType( typeName );
					}
					catch
					{
						if (!throwOnTypeError)
						{
							type = null;
						}
						else
						{
							throw;
						}
					}

					// Missing types are cached as null as well. A later call with the same name
					// skips the lookup and, if throwOnTypeError is set, throws below.
					typeFromTypeName[ typeName ] = type;
				}
			}

			// Check the type has been loaded, otherwise throw an exception.
			if ( (type == null) && throwOnTypeError)
				throw new NullReferenceException( string.Format( "Could not load type: {0} from assembly: {1}", typeName, assemblyName) );

			return type;
			

		}
		#endregion
	
    #region Assembly helpers
		public static Assembly GetAssembly( string assemblyName, bool throwOnError )
		{
			if (string.IsNullOrEmpty(assemblyName))
				throw new ArgumentNullException( "assemblyName" );
			Assembly asm;

			lock (mAssemblyFromAssemblyNameLock)
			{

				// Gets assembly from dictionary
				if (mAssemblyFromAssemblyName.ContainsKey( assemblyName ))
				{
					asm = mAssemblyFromAssemblyName[ assemblyName ];
				}
				else
				{
					// Assembly is not in the dictionary, try to load it
					try
					{
						// Only successful loads are cached, so a name that fails is tried again on
						// every call.
						asm = Assembly.Load( assemblyName );
					}
					catch
					{
						if (!throwOnError)
						{
							asm = null;
						}
						else
						{
							throw;
						}
					}

					if (asm != null)
						mAssemblyFromAssemblyName[ assemblyName ] = asm; // remember the assembly to  backlink it with the types obtained from it later.
				}
			}

			return asm;
		}
		
     public static bool IsDynamicAssembly( AssemblyName assemblyName )
     {
      // Passing Null is not an error condition.
         if (assemblyName == null) return false;
         int compIdDelimIndex = assemblyName.Name.IndexOf('-');
         // A name without '-', or one starting with '-', has no category. For example, 'Script-42'
         // gives 'Script' and true, while '-42' gives false.
         if (compIdDelimIndex <= 0) return false;
         
         string compCategory = assemblyName.Name.Substring(0, compIdDelimIndex);
         return mDynamicAssemblyCompNames.Contains(compCategory);
     }
		#endregion
  
		#region Type name helpers
  /// <summary>
  /// Composes a type name for the type on-design using the dynamic assembly name.
  /// </summary>
  public static string ConstructDynamicTypeName(AssemblyName assemblyName, string typeName)
  {
         string shortTypeName = GetShortTypeName(typeName);
         ComponentIdentity compId = new ComponentIdentity(assemblyName.Name);
         // Example: typeName 'A.B.Foo' keeps only 'Foo', which is appended to the namespace
         // derived from the assembly name's identity.
         return CodeDomHelper.GetDynamicTypeNamespace(compId) + "." + shortTypeName;
  }
  /// <summary>
  /// Composes a full type name for the dynamic type from old-style assemblies.
  /// </summary>
  public static string GetDynamicClassTypeName(string typeName, ComponentIdentity owningCompId)
  {
      return CodeDomHelper.GetDynamicTypeNamespace(owningCompId) + "." + GetShortTypeName(typeName);
  }

  public static string GetTypeResolutionFriendlyName(string typeName, string assemblyName)
     {
         if (string.IsNullOrEmpty(typeName))
            throw new ArgumentNullException("typeName");
         
         // A name already holding a comma is taken as qualified and left alone; for example,
         // 'Foo.Bar' with 'MyLib' becomes 'Foo.Bar, MyLib'.
         if (string.IsNullOrEmpty(assemblyName) ||
             (typeName.IndexOf(",", StringComparison.OrdinalIgnoreCase) >= 0)) return typeName;

         // Types from assemblies that RuntimeHelper.IsCoreAssembly accepts keep the bare type
         // name.
         if (RuntimeHelper.IsCoreAssembly(new AssemblyName(assemblyName))) return typeName;
         return typeName + ", " + assemblyName;
     }
  
		/// <summary>
		/// Extracts the fundamental type name from a type with possible suffix &amp; or [] modifiers.
		/// </summary>
		public static string GetFundamentalTypeName(string typeName, bool resolveArrayType = false )
		{
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");
			string fundamentalName;
			string assemblyName;
			SplitTypeResolutionFriendlyName(typeName, out fundamentalName, out assemblyName);

			// A trailing '&' is always stripped, so 'Foo.Bar&, MyLib' becomes 'Foo.Bar, MyLib'.
			// '[]' is stripped only with resolveArrayType, one level per call, so 'Foo[][]' gives
			// 'Foo[]'.
			if (fundamentalName.EndsWith("&", StringComparison.OrdinalIgnoreCase))
			{
				// Ref parameter
				typeName = GetTypeResolutionFriendlyName(fundamentalName.Substring(0, fundamentalName.Length - 1), assemblyName);
			}
			else if (resolveArrayType && fundamentalName.EndsWith("[]", StringComparison.OrdinalIgnoreCase))
			{
				// Array parameter
				typeName = GetTypeResolutionFriendlyName(fundamentalName.Substring(0, fundamentalName.Length - 2), assemblyName);
			}
			// Without a modifier the input is returned unchanged, including its assembly part.
			return typeName;
		}
		
		public static string GetShortTypeName(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");
			// For example, 'A.B.Foo' gives 'Foo'; a name without '.' is returned whole.
			int index = typeName.LastIndexOf(".");
			if (-1 == index)
				return typeName;
			return typeName.Substring(index + 1);
		}

		/// <summary>
		/// Retrieves the name of the type and the name of the assembly into respective out parameters out of the one resulted from <see cref="GetTypeResolutionFriendlyName"/>.
		/// </summary>
		public static void SplitTypeResolutionFriendlyName(string typeResolutionFriendlyName, out string typeName, out string assemblyName)
		{
			if (string.IsNullOrEmpty(typeResolutionFriendlyName))
				throw new ArgumentNullException("typeResolutionFriendlyName");
			
			// We'll be looking for the type name by splitting the 
			// type full name string at the ","
			const string sep = ", ";
			// The search starts at the last ']' so commas inside generic arguments are skipped;
			// 'G`1[[A, X]], Y' splits into 'G`1[[A, X]]' and 'Y'. Without ']', Math.Max turns the
			// -1 into 0.
			int index = typeResolutionFriendlyName.IndexOf(sep, Math.Max(typeResolutionFriendlyName.LastIndexOf(']'), 0), StringComparison.OrdinalIgnoreCase);

			// we found the ","
			if (index >= 0)
			{
				// get the type name 
				typeName = typeResolutionFriendlyName.Substring(0, index);

				// ","
				index = index + sep.Length;

				// get the assembly name
				assemblyName = typeResolutionFriendlyName.Substring( index );
			}
			else
			{
				typeName = typeResolutionFriendlyName;
				// With no ', ' separator the assembly part is the empty string, never null.
				assemblyName = string.Empty;
			}
        }
     #endregion
  }
}
