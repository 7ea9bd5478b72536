/*
 * Compiles generated script source into loaded assemblies and provides the services that find,
 * instantiate and describe scripts. RuntimeScriptService is the compile path: it hashes the
 * source, reuses a cached result for identical text, and otherwise compiles against a fixed
 * framework set plus the caller's references, loads the bytes and reports errors.
 * ScriptAssemblyHelper and ScriptDictionaryService find script classes by their ScriptIdAttribute
 * and keep one instance per id. ScriptMethodService lists the LINQ method infos for a collection
 * type, and ScriptProjectReferencesService turns project references into assembly wrappers for
 * compilation.
 */
using Microsoft.CodeAnalysis;
using RaltaRix.DynamicMembers;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.MethodInfos;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

namespace Torrovio.Scripting.Services
{
	/// <summary>
	/// Registered as a singleton, so mScriptInfos is shared by every caller in the container.
	/// </summary>
	[Service(typeof(IRuntimeScriptService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio)]
	public class RuntimeScriptService : IRuntimeScriptService
	{
		public RuntimeScriptService(ICompilationService compilationService, Core.AssemblyServices.IAssemblyLoaderService assemblyLoaderService, IMessageService messageService, ITypeResolutionService typeResolutionService, IDIProvider diProvider, ILogger logger, IChecksumService checksumService)
		{
			mCompilationService = compilationService;
			mAssemblyLoaderService = assemblyLoaderService;
			mMessageService = messageService;
			mTypeResolutionService = typeResolutionService;
			mDIProvider = diProvider;
			mLogger = logger;
			mChecksumService = checksumService;
		}

		/// <summary>
		/// Returns the loaded assembly for the source, or null when compilation fails and
		/// errorBehavior does not throw. The checksum of the full text is the cache key, so any
		/// change to the text, even in whitespace, compiles anew.
		/// </summary>
		public IAssembly GetScriptAssembly(string code, IEnumerable<IAssembly> referencedAssemblies,
			ErrorBehavior errorBehavior)
		{
			// An empty string also throws ArgumentNullException, not only null.
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentNullException("code");
			}
			if (referencedAssemblies == null)
			{
				referencedAssemblies = Enumerable.Empty<IAssembly>();
			}

			var checksum = mChecksumService
				.GenerateChecksum(code);

			RuntimeScriptInfo info;
			// A cached failure is reported again on each request, using the caller's current
			// errorBehavior, and its null Assembly is returned.
			if (mScriptInfos.TryGetValue(checksum, out info))
			{
				if (!info.CompileResult.Success)
				{
					ProcessErrors(info.CompileResult, errorBehavior);
				}
				return info.Assembly;
			}

			// The fixed framework set comes first, then the caller's references.
			var locations = GetReferenceLocations(referencedAssemblies);
			ICompileResult compileResult;

			// The checksum is passed to Emit along with the source, and the build is optimized for
			// release.
			compileResult = mCompilationService.Emit(checksum, code, locations, Microsoft.CodeAnalysis.OptimizationLevel.Release, out var compilation);

			// Failures are cached as well as successes, so a broken script is not recompiled until
			// its text changes.
			info = new RuntimeScriptInfo(compileResult);
			mScriptInfos.Add(checksum, info);

			if (compileResult.Success)
			{
				info.Assembly = mAssemblyLoaderService.LoadBytes(compileResult.AssemblyData);
				return info.Assembly;
			}
			ProcessErrors(compileResult, errorBehavior);
			return null;
		}

		/// <summary>
		/// Joins all diagnostic messages one per line, logs them between banner lines, then throws
		/// or shows them. For diagnostics "A" and "B" the message is "A", a newline, then "B". Any
		/// errorBehavior other than Throw or Display only logs.
		/// </summary>
		private void ProcessErrors(ICompileResult compileResult, ErrorBehavior errorBehavior)
		{
			var errorMessage = "";
			var firstError = true;
			foreach (var diag in compileResult.DiagnosticInfos)
			{
				if (!firstError)
				{
					errorMessage += Environment.NewLine;
				}
				errorMessage += diag.Message;
				firstError = false;
			}
			mLogger.LogError<RuntimeScriptService>(RuntimeLoggerConsts.SCRIPT,
				"*** Script Compilation Error ***");
			mLogger.LogError<RuntimeScriptService>(RuntimeLoggerConsts.SCRIPT,
				errorMessage);
			mLogger.LogError<RuntimeScriptService>(RuntimeLoggerConsts.SCRIPT,
				"********************************");

			var logOrShowMessage = "Runtime script compilation error: " + Environment.NewLine + Environment.NewLine +
								   errorMessage;
			if (errorBehavior == ErrorBehavior.Throw)
			{
				// A standalone runtime throws a short message without the compiler diagnostics;
				// otherwise the exception carries all of them.
				var exceptionMessage = IsStandaloneRuntime() ? "Script compilation error." : logOrShowMessage;
				throw new ApplicationException(exceptionMessage);
			}
			if (errorBehavior == ErrorBehavior.Display)
			{
				mMessageService.ShowError(logOrShowMessage);
			}
		}

		/// <summary>
		/// The runtime counts as standalone when the DI provider yields no ITestStatusService.
		/// </summary>
		private bool IsStandaloneRuntime()
		{
			var testStatusService = mDIProvider.TryGetInstance<ITestStatusService>();
			return testStatusService == null;
		}

		/// <summary>
		/// Every listed framework assembly must resolve on the host, because a missing one throws
		/// before compilation starts. The result lists the named assemblies first, then the
		/// assemblies that define ScriptIdAttribute and ServiceAttribute, then each caller
		/// reference that List.Contains does not already find.
		/// </summary>
		private IEnumerable<IAssembly> GetReferenceLocations(IEnumerable<IAssembly> referencedAssemblies)
		{
			var result = new List<IAssembly>();
			var names = new[]
			{
				// core .NET
				"mscorlib",
				"System",
				"System.Core",
				"System.Collections",
				"System.Collections.NonGeneric",
				"System.ComponentModel",
				"System.ComponentModel.Primitives",
				"System.Data",
				"System.Design",
				"System.Drawing",
				"System.Drawing.Common",
				"System.Drawing.Primitives",
				"System.Linq",
				"System.Private.CoreLib",
				"System.Runtime",
				"System.Runtime.InteropServices",
				"System.Windows.Forms",
				"System.Windows.Forms.Primitives",
				"System.Xml",
				"Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",

				// Torrovio
				"RaltaRix",
				"RaltaRix.Adapters",
				"RaltaRix.Adapters.Virtual",
				"RaltaRix.Adapters.Windows",
				"RaltaRix.ExpressTranslators",
				"Torrovio.Remoting",
				"Torrovio.Core"
			};

			foreach (var name in names)
			{
				var assemblyName = new AssemblyName(name);
				var resolvedAssembly = mTypeResolutionService.GetAssembly(assemblyName);
				if (resolvedAssembly == null)
				{
					throw new ApplicationException($"Unable to resolve Assembly: '{assemblyName}'");
				}

				result.Add(new AssemblyWrapper(resolvedAssembly));
			}

			// add script id attribute assembly
			result.Add(new AssemblyWrapper(typeof(ScriptIdAttribute).Assembly));

			// add service attribute assembly
			result.Add(new AssemblyWrapper(typeof(ServiceAttribute).Assembly));

			// add all the referenced assemblies
			foreach (var assembly in referencedAssemblies)
			{
				if (!result.Contains(assembly))
				{
					result.Add(assembly);
				}
			}

			return result;
		}

		private readonly ICompilationService mCompilationService;
		private readonly Core.AssemblyServices.IAssemblyLoaderService mAssemblyLoaderService;
		private readonly IMessageService mMessageService;
		private readonly ITypeResolutionService mTypeResolutionService;
		private readonly IDIProvider mDIProvider;
		private readonly ILogger mLogger;
		private readonly IChecksumService mChecksumService;

		/// <summary>
		/// Compile results keyed by the source checksum; entries are never removed.
		/// </summary>
		private readonly Dictionary<string, RuntimeScriptInfo> mScriptInfos =
			new Dictionary<string, RuntimeScriptInfo>();

		/// <summary>
		/// Pairs a compile result with the assembly loaded from it; Assembly is set only when
		/// compilation succeeded.
		/// </summary>
		private class RuntimeScriptInfo
		{
			public RuntimeScriptInfo(ICompileResult compileResult)
			{
				CompileResult = compileResult;
			}

			public ICompileResult CompileResult { get; }

			public IAssembly Assembly { get; set; }
		}
	}
}

namespace Torrovio.Scripting.Services
{
	/// <summary>
	/// Finds script classes by the id in their ScriptIdAttribute.
	/// </summary>
	[Service(typeof(IScriptAssemblyHelper), ServiceType.Transient, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Designer)]
	public class ScriptAssemblyHelper : IScriptAssemblyHelper
	{
		/// <summary>
		/// Scans every type in the assembly and returns the first whose ScriptIdAttribute id
		/// matches, ignoring case, or null when none does.
		/// </summary>
		public Type GetScriptType(string scriptId, IAssembly assembly)
		{
			if (string.IsNullOrWhiteSpace(scriptId))
				throw new ArgumentNullException("scriptId");
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			var types = assembly.GetTypes();
			foreach (var type in types)
			{
				var customAttribute = type.GetCustomAttribute<ScriptIdAttribute>();
				if (customAttribute != null && customAttribute.ScriptId.Equals(scriptId, StringComparison.OrdinalIgnoreCase))
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns false with a null id for types that lack ScriptIdAttribute.
		/// </summary>
		public bool TryGetScriptIdForType(Type type, out string scriptId)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			var attribute = type.GetCustomAttribute<ScriptIdAttribute>();
			if (attribute == null)
			{
				scriptId = null;
				return false;
			}
			scriptId = attribute.ScriptId;
			return true;
		}
	}
}

namespace Torrovio.Scripting.Services
{
	/// <summary>
	/// Runtime-only singleton holding one instance of each script class, created on first request.
	/// </summary>
	[Service(typeof(IScriptDictionaryService), ServiceType.Singleton, SupportedContainers.Runtime)]
	public class ScriptDictionaryService : IScriptDictionaryService
	{
		public ScriptDictionaryService(IScriptTypeLoader scriptTypeLoader)
		{
			mScriptTypeLoader = scriptTypeLoader;
		}

		public object GetScript(string scriptId)
		{
			if (string.IsNullOrWhiteSpace(scriptId))
				throw new ArgumentNullException("scriptId");

			// Lookup, creation and insertion all happen under one lock, so concurrent callers for
			// the same id get the same instance.
			lock (mScriptDictionary)
			{
				object script;
				// Keys use the dictionary's default comparison, which is case-sensitive.
				if (mScriptDictionary.TryGetValue(scriptId, out script))
					return script;

				// A missing type is not cached, so a later call asks the loader again. The
				// instance is created through the type's public parameterless constructor.
				var scriptType = mScriptTypeLoader.GetScriptType(scriptId, true);
				if (scriptType == null)
					return null;

				script = Activator.CreateInstance(scriptType);
				mScriptDictionary.Add(scriptId, script);
				return script;
			}
		}

		private readonly IScriptTypeLoader mScriptTypeLoader;
		private readonly Dictionary<string, object> mScriptDictionary = new Dictionary<string, object>();
	}
}

namespace Torrovio.Scripting.Services
{
	[Service(typeof(IScriptMethodService), ServiceType.Transient, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Designer)]
	public class ScriptMethodService : IScriptMethodService
	{
		public ScriptMethodService(IDIProvider diProvider, ILinqCompatibilityService linqCompatibilityService)
		{
			mDiProvider = diProvider;
			mLinqCompatibilityService = linqCompatibilityService;
		}

		/// <summary>
		/// Returns no methods for types the compatibility service rejects. Otherwise fromType is
		/// the collection type each method works on and toType is its element type, used for the
		/// reported return types. For element type Foo, ToArray reports Foo[] and ToList reports
		/// List&lt;Foo&gt;, while Reverse keeps the collection type.
		/// </summary>
		public IEnumerable<MethodInfo> GetScriptMethods(Type objectType)
		{
			if (objectType == null)
				throw new ArgumentNullException("objectType");

			var result = new List<MethodInfo>();

			Type fromType;
			Type toType;
			if (!mLinqCompatibilityService.IsLinqCompatible(objectType, out fromType, out toType))
				return result;

			result.Add(new LinqQueryMethodInfo("Where", fromType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("Distinct", fromType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("OrderBy", fromType, LinqMethodType.Ordering, mDiProvider));
			result.Add(new LinqQueryMethodInfo("OrderByDescending", fromType, LinqMethodType.Ordering, mDiProvider));
			result.Add(new LinqSimpleMethodInfo("ToArray", fromType, toType.MakeArrayType(), mDiProvider));
			result.Add(new LinqSimpleMethodInfo("ToList", fromType, typeof(List<>).MakeGenericType(toType), mDiProvider));
			result.Add(new LinqQueryMethodInfo("Any", fromType, typeof(bool), LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("All", fromType, typeof(bool), LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("Count", fromType, typeof(int), LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("First", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("FirstOrDefault", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("Last", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("LastOrDefault", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("Single", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqQueryMethodInfo("SingleOrDefault", fromType, toType, LinqMethodType.Querying, mDiProvider));
			result.Add(new LinqIndexMethodInfo("ElementAt", fromType, toType, mDiProvider));
			result.Add(new LinqIndexMethodInfo("ElementAtOrDefault", fromType, toType, mDiProvider));
			result.Add(new LinqSimpleMethodInfo("Reverse", fromType, fromType, mDiProvider));

			return result;
		}

		private readonly IDIProvider mDiProvider;
		private readonly ILinqCompatibilityService mLinqCompatibilityService;
	}
}

namespace Torrovio.Scripting.Services
{
	[Service(typeof(IScriptProjectReferencesService), ServiceType.Transient, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Designer)]
	public class ScriptProjectReferencesService : IScriptProjectReferencesService
	{
		public ScriptProjectReferencesService(IProjectReferencesService projectReferencesService, ITypeResolutionService typeResolutionService, IAssemblyHelperService assemblyHelperService)
		{
			mProjectReferencesService = projectReferencesService;
			mTypeResolutionService = typeResolutionService;
			mAssemblyHelperService = assemblyHelperService;
		}

		/// <summary>
		/// Wraps each project reference that resolves on the host, keeping the order of the project
		/// references.
		/// </summary>
		public IEnumerable<IAssembly> GetReferencedAssemblies()
		{
			var result = new List<IAssembly>();
			foreach (var reference in mProjectReferencesService.GetReferences())
			{
				var assemblyName = new AssemblyName(reference.Name);
				// a reference this framework lacks is left out: the implicit ones name .NET's (System.Private.CoreLib, ...)
				var assembly = mTypeResolutionService.GetAssembly(assemblyName, false);
				if (assembly != null)
				{
					result.Add(mAssemblyHelperService.CreateWrapper(assembly));
				}
			}
			return result;
		}

		private IProjectReferencesService mProjectReferencesService = null;
		private ITypeResolutionService mTypeResolutionService = null;
		private readonly IAssemblyHelperService mAssemblyHelperService = null;
	}
}
