/*
 * Resolves a type name to a Type by trying Type.GetType, then BuiltinTypeHelper, then a shared
 * cache, and finally a scan of the assemblies loaded in the current AppDomain. Only scan results
 * are cached, guarded by a ReaderWriterLockSlim shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;
using RaltaRix.TypeManagement;

namespace Torrovio.Remoting
{
	public static class RemotingTypeHelper
	{
		private static readonly ReaderWriterLockSlim	mTypeDictionaryLock = new ReaderWriterLockSlim();
		private static readonly Dictionary<string, Type>	mTypeDictionary = new Dictionary<string, Type>();

		//------------------------------------------------------------------------
		public static Type ResolveType(string typeName, bool throwError = false)
		{
			if(String.IsNullOrEmpty(typeName))
			{
				throw new ArgumentNullException("typeName");
			}

			// Try the standard type lookup first.
			Type type = Type.GetType(typeName);
			if(type != null)
				return type;
			
			// Next, try builtin types
			type = BuiltinTypeHelper.GetBuiltinType(typeName);
			if(type != null)
				return type;

			// Only one thread can hold the upgradeable read lock at a time, so concurrent cache
			// misses are scanned one after another.
			mTypeDictionaryLock.EnterUpgradeableReadLock();
			try
			{
				if(!mTypeDictionary.TryGetValue(typeName, out type))
				{					
					mTypeDictionaryLock.EnterWriteLock();
					try
					{
						string typeNameWithoutAssemblyName;
						string assemblyName;
						SplitTypeResolutionFriendlyName(typeName, out typeNameWithoutAssemblyName,out assemblyName);

						var assemblies = AppDomain.CurrentDomain.GetAssemblies();
						foreach (var assembly in assemblies)
						{
						    // With an assembly name, only the assembly of that simple name is
						    // searched, and the loop stops there whether or not the type is found.
						    // Without one, the first loaded assembly that defines the type wins.
						    if (!string.IsNullOrEmpty(assemblyName) && assembly.GetName().Name != assemblyName)
						        continue;

						    type = assembly.GetType(typeNameWithoutAssemblyName);
						    if (type != null || !string.IsNullOrEmpty(assemblyName))
						        break;
						}
						// Names that fail to resolve are not cached, so a later call can find them
						// once their assembly is loaded.
						if(type != null && !mTypeDictionary.ContainsKey(typeName))
							mTypeDictionary.Add(typeName, type);
					}
					finally
					{
						mTypeDictionaryLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				mTypeDictionaryLock.ExitUpgradeableReadLock();
			}

			// With throwError false, an unresolved name yields null.
			if(type == null && throwError)
			{
				throw new ApplicationException("Unable to resolve type: '" + typeName + "'");
			}

			return type;
		}
		//----------------------------------------------------------------------
		public static void SplitTypeResolutionFriendlyName(String typeResolutionFriendlyName, out String typeName, out String assemblyName)
		{
			// An empty name is reported with ArgumentNullException, the same as a null one.
			if(String.IsNullOrEmpty(typeResolutionFriendlyName))
			{
				throw new ArgumentNullException("typeResolutionFriendlyName");
			}

			// Split the minimally qualified name into the type name and the
            // assembly name
            int lastComma = typeResolutionFriendlyName.LastIndexOf(", ",StringComparison.OrdinalIgnoreCase);
			// Splits at the last comma followed by a space. For "List`1[[X, LibA]], LibB" the type
			// is "List`1[[X, LibA]]" and the assembly is "LibB"; a name with no such comma gets an
			// empty assembly name.
			if(lastComma >= 0)
			{
				typeName		= typeResolutionFriendlyName.Substring(0, lastComma);
				assemblyName	= typeResolutionFriendlyName.Substring(lastComma + ", ".Length);
			}
			else
			{
				typeName		= typeResolutionFriendlyName;
				assemblyName	= String.Empty;
			}

		}
	}
}
