/*
 * Locates an HLLAPI library in a directory tree and reports which entry-point function to call.
 * GetHllApiDll validates the directory, and FindAllDlls collects .dll files whose names fit
 * mDllRegex. FindBestMatch then reads each candidate's exports through FindAllFunctions, which
 * asks ScoutInterop for the export table, and keeps the DLL with the highest-priority known entry
 * point. Priority follows mKnownFunctions: WinHLLAPI, then _thllapi@16, then hllapi. WinHLLAPI
 * counts only when its companion functions are exported too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Interop;
using RaltaRix.Utils.Extensions;

#nullable enable
namespace Torrovio.Autopilot.Design.Services
{
	[Service(typeof(IHllApiFinderService), ServiceType.Shared, SupportedContainers.AutopilotProject)]
	public class HllApiFinderService : IHllApiFinderService
	{
		/// <summary>
		/// The WinHLLAPI entry-point function used to identify the API DLL.
		/// </summary>
		public const string WIN_HLLAPI_EXPORT = "WinHLLAPI";

		/// <summary>
		/// The _thllapi@16 entry-point function used to identify the API DLL.
		/// </summary>
		public const string THLLAPI_EXPORT = "_thllapi@16";

		/// <summary>
		/// The legacy HLLAPI entry-point function name. Lowest priority.
		/// </summary>
		public const string HLLAPI_EXPORT = "hllapi";

		/// <summary>
		/// Expected exports of a full WinHLLAPI implementation.
		/// If WinHLLAPI is exported, the DLL must also export all of these;
		/// otherwise it is likely a shim or stub DLL that exports the
		/// function name but does not implement the real WinHLLAPI interface.
		/// </summary>
		private static readonly HashSet<string> mWinHllApiExpectedFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"WinHLLAPIAsync",
			"WinHLLAPICleanup",
			"WinHLLAPIStartup"
		};

		private readonly ILogger mLogger;
		private readonly Regex mDllRegex;
		private readonly string[] mKnownFunctions;

		public HllApiFinderService(ILogger logger)
		{
			mLogger = logger;
			// Case-insensitive match on the whole file name: any name containing hll, hlapi or
			// ehap, or exactly niapi, passhll or passhll32, each with the .dll extension.
			mDllRegex = new Regex(@"(?i)^(?:.*(?:hll|hlapi|ehap).*|niapi|passhll(?:32)?)\.dll$");
			// The array order is the priority order; a lower index wins in FindBestMatch.
			mKnownFunctions = new string[] { WIN_HLLAPI_EXPORT, THLLAPI_EXPORT, HLLAPI_EXPORT };
		}

		/// <summary>
		/// Searches the specified directory for the HLLAPI API dll
		/// </summary>
		/// <param name="searchDirectory">The directory to search</param>
		/// <param name="hllApiFunctionName">When this method returns, contains the name of the API function that was found.</param>
		/// <returns>The path of the best matching HLLAPI DLL, or null if the HLLAPI
		/// DLL was not found.
		/// </returns>
		public string? GetHllApiDll(string searchDirectory, out string? hllApiFunctionName)
		{
			// Cleared first so that the null returns leave the out value null.
			hllApiFunctionName = null;

			if (string.IsNullOrWhiteSpace(searchDirectory))
			{
				throw new ArgumentException("Search directory must not be null or whitespace.", nameof(searchDirectory));
			}

			if (!Directory.Exists(searchDirectory))
			{
				throw new DirectoryNotFoundException($"The directory '{searchDirectory}' does not exist.");
			}

			mLogger.LogInformation<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"Searching for HLLAPI DLL in '{searchDirectory}'.");

			List<string> candidateDlls = FindAllDlls(searchDirectory);
			if (candidateDlls.Count == 0)
			{
				mLogger.LogDebug<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"No candidate HLLAPI DLLs found in '{searchDirectory}'.");
				return null;
			}

			mLogger.LogInformation<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"Found {candidateDlls.Count} candidate HLLAPI DLL(s) in '{searchDirectory}'.");
			return FindBestMatch(candidateDlls, out hllApiFunctionName);
		}

		/// <summary>
		/// From the provided candidate DLLs, returns the highest-priority DLL
		/// that exports a known HLLAPI function.
		/// </summary>
		private string? FindBestMatch(List<string> candidateDlls, out string? hllApiFunctionName)
		{
			hllApiFunctionName = null;

			string? bestMatch = null;
			// Starting at the array length lets the inner loop test every known function for the
			// first DLL that exports any of them.
			int bestFunctionIndex = mKnownFunctions.Length; // worst possible index

			foreach (string dllPath in candidateDlls)
			{
				HashSet<string> exportedFunctions;
				try
				{
					exportedFunctions = FindAllFunctions(dllPath);
				}
				catch (Exception ex) when (ex is MissingMethodException || ex is TypeLoadException)
				{
					// These two exceptions arise when the interop layer lacks AnalyzeDllExports.
					// They are rethrown as InvalidOperationException and end the whole search
					// instead of skipping a single DLL.
					throw new InvalidOperationException(
						"The referenced Torrovio Native Foundation version does not support DLL export analysis. " +
						"Update it to a version that provides ScoutInterop.AnalyzeDllExports.", ex);
				}

				// An empty set also results from a null analysis in FindAllFunctions.
				if (exportedFunctions.Count == 0)
				{
					mLogger.LogDebug<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"DLL '{dllPath}' exports no functions.");
					continue;
				}

				mLogger.LogInformation<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"DLL '{dllPath}' exports {exportedFunctions.Count} function(s).");

				// Check if this DLL wins
				for (int efixc = 0; efixc < bestFunctionIndex; ++efixc)
				{
					// Only functions with a lower index than the current best are tested, so a
					// later DLL replaces the choice only with a strictly better entry point, and
					// ties keep the earlier DLL. Example: A exports hllapi, B exports _thllapi@16,
					// C exports hllapi. A is chosen, then B replaces it, and C is tested only
					// against WinHLLAPI, so B stays.
					string functionName = mKnownFunctions[efixc];
					if (exportedFunctions.Contains(functionName))
					{
						// A WinHLLAPI export without all its companions skips only that entry
						// point. The loop continues, so the same DLL can still win through
						// _thllapi@16 or hllapi.
						if (functionName == WIN_HLLAPI_EXPORT && !mWinHllApiExpectedFunctions.IsSubsetOf(exportedFunctions))
						{
							IEnumerable<string> missingFunctions = mWinHllApiExpectedFunctions.Where(f => !exportedFunctions.Contains(f));
							mLogger.LogWarning<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"DLL '{dllPath}' exports WinHLLAPI but is missing required functions: {string.Join(", ", missingFunctions)}. Skipping.");
							continue;
						}

						bestMatch = dllPath;
						bestFunctionIndex = efixc;
						// The reported name uses the constant's spelling, even though exports are
						// matched ignoring case.
						hllApiFunctionName = functionName;

						// Highest possible priority - return immediately
						if (bestFunctionIndex == 0)
						{
							mLogger.LogInformation<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"Selected HLLAPI DLL '{bestMatch}' using entry-point '{hllApiFunctionName}'.");
							return bestMatch;
						}

						break; // no need to check lower-priority functions for this DLL
					}
				}
			}

			if (bestMatch != null)
			{
				mLogger.LogInformation<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, $"Selected HLLAPI DLL '{bestMatch}' using entry-point '{hllApiFunctionName}'.");
			}
			else
			{
				mLogger.LogDebug<HllApiFinderService>(StudioLoggerConsts.AUTOPILOT, "No candidate DLL exports a qualifying HLLAPI entry-point function.");
			}

			return bestMatch;
		}

		/// <summary>
		/// Gets all .dll files that match our naming convention within
		/// the specified directory.
		/// </summary>
		/// <param name="rootDirectory">The directory to search, including subdirectories</param>
		/// <returns>A list of matching HLLAPI dlls found, which may be empty</returns>
		private List<string> FindAllDlls(string rootDirectory)
		{
			// Repeats the checks in GetHllApiDll, so this method throws the same way when called
			// on its own.
			if (string.IsNullOrWhiteSpace(rootDirectory))
			{
				throw new ArgumentException("Root directory must not be null or whitespace.", nameof(rootDirectory));
			}

			if (!Directory.Exists(rootDirectory))
			{
				throw new DirectoryNotFoundException($"The directory '{rootDirectory}' does not exist.");
			}

			// Subdirectories are searched too, and inaccessible folders are skipped rather than
			// ending the enumeration.
			var enumerationOptions = new EnumerationOptions
			{
				RecurseSubdirectories = true,
				IgnoreInaccessible = true
			};

			var result = new List<string>();
			foreach (var d in Directory.EnumerateFiles(rootDirectory, "*.dll", enumerationOptions))
			{
				// Only the file name is tested, so a folder whose name contains hll does not
				// qualify the DLLs inside it.
				if (mDllRegex.IsMatch(Path.GetFileName(d)))
				{
					result.Add(d);
				}
			}

			return result;
		}

		/// <summary>
		/// Uses <see cref="ScoutInterop.AnalyzeDllExports"/> to read the DLL's exports
		/// without loading the DLL into the studio process.
		/// </summary>
		/// <param name="dllPath">The DLL path of the HLLAPI library to be explored.</param>
		/// <returns>A <see cref="HashSet{T}"/> with the names of all exported functions in the DLL.</returns>
		/// <exception cref="ArgumentException">Thrown when <paramref name="dllPath"/> is null or whitespace.</exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private HashSet<string> FindAllFunctions(string dllPath)
		{
			if (string.IsNullOrWhiteSpace(dllPath))
			{
				throw new ArgumentException("DLL path must not be null or whitespace.", nameof(dllPath));
			}

			// Case-insensitive, so exports spelled WINHLLAPI or Hllapi still match the known
			// names.
			var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			// Because this method is never inlined, the ScoutInterop call is bound when this
			// method is compiled, so a missing member surfaces inside the try block in
			// FindBestMatch.
			DllExportAnalysisResult? analysisResult = ScoutInterop.AnalyzeDllExports(dllPath);
			// A null analysis yields an empty set, which FindBestMatch logs and skips.
			if (analysisResult == null)
			{
				return result;
			}

			foreach (ExportInfo export in analysisResult.Exports)
			{
				string? name = export.Name;
				result.Add(name);
			}

			return result;
		}
	}
}

#nullable restore
