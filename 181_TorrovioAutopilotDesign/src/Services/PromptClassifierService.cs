/*
 * Asks the language model which files a prompt needs and turns the reply into a checked list.
 * GetClassifierFiles runs the classifier prompt through the prompt engine and splits the
 * comma-separated reply with ParseClassifierResponse. It then drops names the prompt map does not
 * know for the target key and merges in the files that key always requires. PromptExecutionOptions
 * carries the flag that decides whether execution errors are shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.AI.Models;
using Torrovio.AI.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Service that classifies prompts into specific sections using LLM.
    /// </summary>
    [Service(typeof(IPromptClassifierService), ServiceType.SolutionSpecific)]
    public class PromptClassifierService : IPromptClassifierService
    {
        #region Fields

        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
        private readonly IPromptMapService mPromptMapService;
        private readonly ILogger mLogger;

        #endregion

        #region Constructor

        public PromptClassifierService(
            IAutopilotPromptEngine autopilotPromptEngine,
            IPromptMapService promptMapService,
            ILogger logger)
        {
            mAutopilotPromptEngine = autopilotPromptEngine;
            mPromptMapService = promptMapService;
            mLogger = logger;
        }

        #endregion

        #region IPromptClassifierService Implementation

        /// <summary>
        /// classifierPromptKey picks the prompt that is run. targetPromptKey picks the known and
        /// required file names that the reply is checked and merged against. Blank keys or null
        /// placeholders throw before anything is executed.
        /// </summary>
        public IEnumerable<string> GetClassifierFiles(string classifierPromptKey, string targetPromptKey, Dictionary<string, string> placeholders, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(classifierPromptKey))
            {
                throw new ArgumentNullException(nameof(classifierPromptKey));
            }

            if (string.IsNullOrWhiteSpace(targetPromptKey))
            {
                throw new ArgumentNullException(nameof(targetPromptKey));
            }

            if (placeholders == null)
            {
                throw new ArgumentNullException(nameof(placeholders));
            }

            // Build classifier prompt request
            PromptData classifierRequest = new PromptData
            {
                Area = "Autopilot",
                PromptKey = classifierPromptKey,
                Placeholders = placeholders
            };

            // Execute classifier prompt using AutopilotPromptEngine directly
            string classifierResponse = mAutopilotPromptEngine.ExecutePrompt(classifierRequest, cancellationToken, new PromptExecutionOptions { ShowInternalError = false });

            // Parse comma-delimited response into file names
            string[] classifierFiles = ParseClassifierResponse(classifierResponse);

            // Validate classifier response against valid file names
            IEnumerable<string> allFileNames = mPromptMapService.GetAllClassifierFileNames(targetPromptKey);
            // Names are compared ignoring case. If the prompt map knows no names for the key, the
            // set is empty and the reply is kept unfiltered, since there is nothing to check it
            // against.
            HashSet<string> validFileNames = new HashSet<string>(allFileNames, StringComparer.OrdinalIgnoreCase);

            if (validFileNames.Count > 0)
            {
                // Unknown names are logged as a warning and removed, and the reply keeps its
                // order.
                string[] hallucinated = classifierFiles.Where(s => !validFileNames.Contains(s)).ToArray();
                if (hallucinated.Length > 0)
                {
                    mLogger.LogWarning<PromptClassifierService>(StudioLoggerConsts.AUTOPILOT, "Classifier returned non-existent file(s) that were removed: " + string.Join(", ", hallucinated));
                    classifierFiles = classifierFiles.Where(s => validFileNames.Contains(s)).ToArray();
                }
            }

            // Without required files the filtered reply is returned as is, and the debug summary
            // below is not logged.
            string[] requiredFiles = mPromptMapService.GetRequiredClassifierFiles(targetPromptKey).ToArray();

            // No required files for this prompt key ⇒ return classifier results unchanged
            if (requiredFiles.Length == 0)
            {
                return classifierFiles;
            }

            HashSet<string> requiredSet = new HashSet<string>(requiredFiles, StringComparer.OrdinalIgnoreCase);
            // Holds the reply's names that are not already required, so no file appears twice in
            // the result.
            string[] missingFiles = classifierFiles.Where(s => !requiredSet.Contains(s)).ToArray();

            // Up to three required files come first, then the reply's extra files, then the
            // remaining required files. Example: required [A, B, C, D] and reply [x, B, y] give
            // [A, B, C, x, y, D].
            int headCount = Math.Min(requiredFiles.Length, 3);
            List<string> merged = new List<string>(requiredFiles.Length + missingFiles.Length);
            merged.AddRange(requiredFiles.Take(headCount));
            merged.AddRange(missingFiles);
            merged.AddRange(requiredFiles.Skip(headCount));

            mLogger.LogDebug<PromptClassifierService>(StudioLoggerConsts.AUTOPILOT, $"Classifier selected {classifierFiles.Length} sections, {merged.Count} total files after merging required files.");
            return merged.ToArray();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Splits on commas, trims each part, and skips blanks and the word 'none' in any case.
        /// Repeats are removed ignoring case, keeping the first spelling. Example: 'a.md, None,
        /// ,A.md, b.md' yields [a.md, b.md]. A blank reply yields an empty array.
        /// </summary>
        private string[] ParseClassifierResponse(string response)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                return [];
            }

            // Split by comma and trim whitespace
            string[] components = response.Split(new[] { ',' }, StringSplitOptions.None);
            List<string> result = new List<string>();

            foreach (string component in components)
            {
                string trimmed = component.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    if (trimmed.Equals("none", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    result.Add(trimmed);
                }
            }

            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        #endregion
    }

    /// <summary>
    /// Options for controlling prompt execution behavior.
    /// </summary>
    public class PromptExecutionOptions
    {
        /// <summary>
        /// Gets or sets whether errors should be shown to the user visually. Default: true.
        /// </summary>
        public bool ShowInternalError { get; init; } = true;

        /// <summary>
        /// Default execution options instance.
        /// </summary>
        public static readonly PromptExecutionOptions Defaults = new PromptExecutionOptions();
    }
}
