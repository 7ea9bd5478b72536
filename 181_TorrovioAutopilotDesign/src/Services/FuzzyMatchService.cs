/*
 * Scores how closely a name resembles candidate strings, workspace design components or
 * scope-qualified component files, and grades each score as a confidence level. Every matcher
 * lowercases both sides, gets a FuzzySharp ratio from 0 to 100, and maps it through the configured
 * High, Medium and Low thresholds in EvaluateConfidence. The list matchers group candidates by
 * name and pass the names to MatchItems, which keeps only the single best tier at Medium or above.
 * They log the kept names, then expand each one back into the positions or files that carry it.
 * Every item of one result therefore shares the confidence of its top ratio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix.Design;
using RaltaRix.Design;
using Raffinert.FuzzySharp;

namespace Torrovio.Autopilot.Design.Services
{
	[Service(typeof(IFuzzyMatchService), ServiceType.Shared, SupportedContainers.AutopilotProject)]
	public class FuzzyMatchService : IFuzzyMatchService
	{
		private const FuzzyMatchConfidence MINIMUM_CONFIDENCE = FuzzyMatchConfidence.Medium;

		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
		private readonly IDIProvider mDIProvider;
		private readonly IAutopilotConfigurationService mAutopilotConfigurationService;

		private ILogger mLogger;

		public FuzzyMatchService(IWorkspaceIndexService workspaceIndexService, IComponentInfoService compInfoService,
			IStudioScopedAutomationHelper studioScopedAutomationHelper, IDIProvider dIProvider,
			IAutopilotConfigurationService autopilotConfigurationService)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mComponentInfoService = compInfoService;
			mStudioScopedAutomationHelper = studioScopedAutomationHelper;
			mDIProvider = dIProvider;
			mAutopilotConfigurationService = autopilotConfigurationService;
		}

		/// <summary>
		/// Resolved from the DI provider on first use and cached in mLogger for later calls.
		/// </summary>
		protected internal ILogger Logger
		{
			get
			{
				return mLogger ?? (mLogger = mDIProvider.GetInstance<ILogger>());
			}
		}

		public FuzzyMatchConfidence GetFuzzyMatchConfidence(string source, string target)
		{
			return GetFuzzyMatchConfidence(source, target, out _);
		}

		/// <summary>
		/// Only a ratio of exactly 100 counts; lower ratios are not exact, even when they reach
		/// High confidence.
		/// </summary>
		public bool IsExactMatch(int matchRatio)
		{
			return matchRatio == 100;
		}

		/// <summary>
		/// Both strings are lowercased with the current culture before Fuzz.Ratio, so "Save" and
		/// "SAVE" compare equal. The raw ratio goes out through matchRatio for callers that rank or
		/// log it.
		/// </summary>
		public FuzzyMatchConfidence GetFuzzyMatchConfidence(string source, string target, out int matchRatio)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			string srcLower = source.ToLower();
			string targetLower = target.ToLower();

			matchRatio = Fuzz.Ratio(srcLower, targetLower);
			return EvaluateConfidence(matchRatio);
		}

		public string GetBestFuzzyMatch(string source, IEnumerable<string> targetList, out FuzzyMatchConfidence confidence)
		{
			// A whitespace-only source is rejected with ArgumentNullException, the same as a null
			// one.
			if (string.IsNullOrWhiteSpace(source))
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (targetList == null)
			{
				throw new ArgumentNullException(nameof(targetList));
			}

			var topResultsByRatio = MatchItems(source, targetList);

			LogMatchResults(source, topResultsByRatio);

			// MatchItems yields nothing when no candidate reaches Medium, so the caller gets null
			// with None confidence rather than a weak guess.
			if (!topResultsByRatio.Any())
			{
				confidence = FuzzyMatchConfidence.None;
				return null;
			}

			// The pairs are sorted by ratio descending, so the first is the highest-ratio name,
			// and its ratio decides the reported confidence.
			var bestMatch = topResultsByRatio.FirstOrDefault();
			confidence = EvaluateConfidence(bestMatch.Value);

			Logger.LogDebug<FuzzyMatchService>(StudioLoggerConsts.AI, $"Using first result '{bestMatch.Key}' with {confidence} confidence.");

			return bestMatch.Key;
		}

		public IEnumerable<string> GetBestFuzzyMatches(string source, IEnumerable<string> targetList, out FuzzyMatchConfidence confidence, out int[] matchIndexes)
		{
			if (string.IsNullOrWhiteSpace(source))
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (targetList == null)
			{
				throw new ArgumentNullException(nameof(targetList));
			}

			// Maps each distinct target string to every position where it occurs, so duplicates
			// are scored once but all their positions are still returned. Example:
			// ["Save","Open","Save"] gives Save→[0,2] and Open→[1].
			var targetIndexes = new Dictionary<string, List<int>>();
			var targetArray = targetList.ToArray();
			for (int i = 0; i < targetArray.Length; i++)
			{
				string target = targetArray[i];
				if (targetIndexes.TryGetValue(target, out List<int> indexes))
				{
					indexes.Add(i);
				}
				else
				{
					targetIndexes[target] = new List<int> { i };
				}
			}

			var topResults = MatchItems(source, targetIndexes.Keys);

			LogMatchResults(source, topResults);

			if (!topResults.Any())
			{
				confidence = FuzzyMatchConfidence.None;
				matchIndexes = Array.Empty<int>();
				return Array.Empty<string>();
			}

			var matchValue = topResults.FirstOrDefault().Value;
			confidence = EvaluateConfidence(matchValue);
			// Indexes follow ratio order, and the positions of one string stay ascending. In the
			// example above, if only Save is kept, matchIndexes is [0,2] and the returned strings
			// are ["Save","Save"], parallel to it.
			matchIndexes = topResults.SelectMany(pair => targetIndexes[pair.Key]).ToArray();
			return matchIndexes.Select(matchIndex => targetArray[matchIndex]).ToArray();
		}

		public bool IsFuzzyMatch(string source, string target)
		{
			return IsFuzzyMatch(source, target, out _);
		}

		public bool IsFuzzyMatch(string source, string target, out FuzzyMatchConfidence confidence)
		{
			confidence = GetFuzzyMatchConfidence(source, target);
			// Medium or High counts as a match; Low and None do not.
			return confidence >= FuzzyMatchConfidence.Medium;
		}

		public bool IsFirstWordFuzzyMatch(string source, string target)
		{
			// Splitting always yields at least one element, so a first word always exists; a
			// source with a leading space gives an empty first word.
			var firstWord = source.Split(new[] { " " }, StringSplitOptions.None).ElementAtOrDefault(0);
			return IsFuzzyMatch(firstWord, target);
		}

		/// <summary>
		/// Returns the first result of FuzzyMatchDesignCompList, which is the highest-ratio
		/// component, or null when nothing reaches Medium.
		/// </summary>
		public FuzzyMatchInfo FuzzyMatchDesignComponent(string nameToMatch, DesignComponentKind designComponentKind)
		{
			return FuzzyMatchDesignCompList(nameToMatch, designComponentKind).FirstOrDefault();
		}

		public IEnumerable<FuzzyMatchInfo> FuzzyMatchDesignCompList(string nameToMatch, DesignComponentKind designComponentKind)
		{
			if (string.IsNullOrEmpty(nameToMatch))
			{
				throw new ArgumentNullException(nameof(nameToMatch));
			}

			var filesByName = new Dictionary<string, List<FileInformation>>();

			// Only workspace design-component files of the requested kind take part. Several files
			// may share one component name, so each name maps to a list of files.
			foreach (var file in mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.DesignComponent))
			{
				var identity = new ComponentIdentity(file.Id);
				if (mComponentInfoService.IsDesignComponentKind(identity, designComponentKind))
				{
					var name = mComponentInfoService.GetName(identity);

					if (filesByName.TryGetValue(name, out var files))
					{
						files.Add(file);
					}
					else
					{
						filesByName[name] = new List<FileInformation> { file };
					}
				}
			}

			var topResultsByRatio = MatchItems(nameToMatch, filesByName.Keys);

			LogMatchResults(nameToMatch, topResultsByRatio, "component(s)");

			if (!topResultsByRatio.Any())
			{
				return Array.Empty<FuzzyMatchInfo>();
			}

			var confidence = EvaluateConfidence(topResultsByRatio.FirstOrDefault().Value);

			// Every file under a kept name becomes one result carrying that name's ratio, so one
			// ratio can produce several results, in descending ratio order.
			return topResultsByRatio
				.SelectMany(pair => filesByName[pair.Key]
					.Select(file => new FuzzyMatchInfo
					{
						Confidence = confidence,
						MatchRatio = pair.Value,
						DesignComponentId = new ComponentIdentity(file.Id),
						DesignComponentName = pair.Key,
						FileInfo = file
					})
				)
				.ToArray();
		}

		public IEnumerable<FuzzyMatchInfo> FuzzyMatchScopeQualifiedComponents(string nameToMatch, IEnumerable<FileInformation> componentFiles)
		{
			if (string.IsNullOrEmpty(nameToMatch))
			{
				throw new ArgumentNullException(nameof(nameToMatch));
			}
			if (componentFiles == null)
			{
				throw new ArgumentNullException(nameof(componentFiles));
			}
			// An empty file set returns an empty result before any name lookups are made.
			if (!componentFiles.Any())
			{
				return Array.Empty<FuzzyMatchInfo>();
			}

			var filesByName = new Dictionary<string, List<FileInformation>>();
			// Keeps each file's name variations so the reported name can later be taken from the
			// same array that produced the match.
			var allNameVariationsByFile = new Dictionary<FileInformation, string[]>();
			foreach (var file in componentFiles)
			{
				allNameVariationsByFile[file] = GetComponentNameVariations(file);
				foreach (var name in allNameVariationsByFile[file])
				{
					if (filesByName.TryGetValue(name, out var files))
					{
						files.Add(file);
					}
					else
					{
						filesByName[name] = new List<FileInformation> { file };
					}
				}
			}

			var topResultsByRatio = MatchItems(nameToMatch, filesByName.Keys);

			LogMatchResults(nameToMatch, topResultsByRatio, "component(s)");

			if (!topResultsByRatio.Any())
			{
				return Array.Empty<FuzzyMatchInfo>();
			}

			var confidence = EvaluateConfidence(topResultsByRatio.FirstOrDefault().Value);

			var fuzzyResults = new List<FuzzyMatchInfo>();
			foreach (var pair in topResultsByRatio)
			{
				foreach (var file in filesByName[pair.Key])
				{
					// A file can match through several of its variations. Because pairs arrive in
					// descending ratio, only its best-ratio match is kept.
					if (fuzzyResults.Any(r => r.FileInfo == file))
					{
						continue;
					}

					// The last variation carries every container prefix and is reported even when
					// a shorter variation produced the match.
					var name = allNameVariationsByFile[file].Last(); // scope-qualified name

					fuzzyResults.Add(new FuzzyMatchInfo
					{
						Confidence = confidence,
						DesignComponentName = name,
						MatchRatio = pair.Value,
						DesignComponentId = new ComponentIdentity(file.Id),
						FileInfo = file
					});
				}
			}

			return fuzzyResults;
		}

		/// <summary>
		/// Get the items that match the input, considering all items that match with at least Medium confidence. 
		/// Within those, if there are any matches with higher confidence than Medium, ignore the Medium matches.
		/// </summary>
		/// <param name="input">The value with which we will match against <paramref name="items"/>.</param>
		/// <param name="items">The items to match.</param>
		/// <returns>The matches.</returns>
		private IOrderedEnumerable<KeyValuePair<string, int>> MatchItems(string input, IEnumerable<string> items)
		{
			// Starting the bar at Medium drops Low and None candidates entirely; the bar then
			// rises to the best tier seen.
			var confidence = FuzzyMatchConfidence.Medium;

			var resultsByRatio = new Dictionary<string, int>();
			foreach (var item in items)
			{
				var currConfidence = GetFuzzyMatchConfidence(input, item, out int ratio);
				// A better tier discards everything gathered so far. Example with High at 90 and
				// Medium at 70: ratios 75, 95, 80 in that order keep 75, then clear and keep only
				// 95, then skip 80 because Medium is now below the bar.
				if (currConfidence > confidence)
				{
					resultsByRatio.Clear();
					resultsByRatio[item] = ratio;
					confidence = currConfidence;
				}
				else if (currConfidence == confidence)
				{
					resultsByRatio[item] = ratio;
				}
			}

			// The ordered result is lazy, so each Any, FirstOrDefault, Count or foreach on it
			// sorts the dictionary again. The dictionary is not changed afterwards, so every pass
			// sees the same items.
			return resultsByRatio.OrderByDescending(pair => pair.Value);
		}

		private void LogMatchResults(string source, IOrderedEnumerable<KeyValuePair<string, int>> matches, string itemType = "item(s)")
		{
			if (!matches.Any())
			{
				Logger.LogDebug<FuzzyMatchService>(StudioLoggerConsts.AI, $"Fuzzy matched '{source}' to 0 {itemType} with at least {FuzzyMatchConfidence.Medium} confidence.");
				return;
			}

			// The confidence comes from the top ratio and is printed beside every item, since
			// MatchItems keeps only one tier.
			var confidence = EvaluateConfidence(matches.FirstOrDefault().Value);
			Logger.LogDebug<FuzzyMatchService>(StudioLoggerConsts.AI, $"Fuzzy matched '{source}' to {matches.Count()} {itemType} with {confidence} confidence.");
			foreach (var pair in matches)
			{
				Logger.LogDebug<FuzzyMatchService>(StudioLoggerConsts.AI, $"Fuzzy matched '{pair.Key}' {confidence}({pair.Value}) confidence.");
			}
		}

		/// <summary>
		/// Thresholds are checked from High downward, so a ratio meeting several of them gets the
		/// highest. For example, with High at 90 and Medium at 70, a ratio of 85 yields Medium and
		/// 90 yields High.
		/// </summary>
		private FuzzyMatchConfidence EvaluateConfidence(int matchRatio)
		{
			if (matchRatio >= mAutopilotConfigurationService.HighConfidenceThreshold)
			{
				return FuzzyMatchConfidence.High;
			}

			if (matchRatio >= mAutopilotConfigurationService.MediumConfidenceThreshold)
			{
				return FuzzyMatchConfidence.Medium;
			}

			if (matchRatio >= mAutopilotConfigurationService.LowConfidenceThreshold)
			{
				return FuzzyMatchConfidence.Low;
			}

			return FuzzyMatchConfidence.None;
		}

		/// <summary>
		/// A file that is not a design component contributes only its file name without extension.
		/// For a design component, the list starts with the plain name, and each scoped container
		/// name is prefixed to the previous entry: Button with containers Dialog then Main yields
		/// Button, Dialog.Button, Main.Dialog.Button.
		/// </summary>
		private string[] GetComponentNameVariations(FileInformation itemInfo)
		{
			var id = new ComponentIdentity(itemInfo.Id);
			if (!mComponentInfoService.IsDesignComponent(id))
			{
				return new string[] { Path.GetFileNameWithoutExtension(itemInfo.Path) };
			}

			var name = mComponentInfoService.GetName(id);
			var names = new List<string> { name };
			var containerNames = mStudioScopedAutomationHelper.GetScopedContainerNames(itemInfo.Id);
			foreach (var containerName in containerNames)
			{
				name = $"{containerName}.{name}";
				names.Add(name);
			}

			return names.ToArray();
		}
	}
}
