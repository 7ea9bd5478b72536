using RaltaRix.Utils.Extensions;
using Torrovio.AI.Models;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// Config and the classifier id lookup are cached in fields on first use and never refreshed,
    /// so they last as long as this instance.
    /// </summary>
    [Service(typeof(IPromptMapService))]
    public class PromptMapService : IPromptMapService
    {
        public PromptMapService(IPromptMapLoaderService promptMapLoaderService, IPromptHelper promptHelper, ILogger logger)
        {
            mPromptMapLoaderService = promptMapLoaderService;
            mPromptHelper = promptHelper;
            mLogger = logger;
        }
        /// <summary>
        /// Gets the user prompt content for the specified area and prompt key by recursively resolving its file content and hydrating required placeholders using the provided parameter map.
        /// </summary>
        public string GetUserPrompt(string area, string promptKey, Dictionary<string, string> parameterMap)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));
            if (parameterMap == null) throw new ArgumentNullException(nameof(parameterMap));

            // Area must match exactly and PromptKey ignores case. An unknown pair returns null; a
            // prompt with no user files returns an empty string.
            PromptModel promptModel = GetPromptModel(area, promptKey);
            if (promptModel == null) return null;

            StringBuilder userPromptBuilder = new StringBuilder();
            if (promptModel.User.Files != null)
            {
                foreach (PromptUserFileModel userFile in promptModel.User.Files)
                {
                    // AppendLine puts a line break after every file, including the last one.
                    userPromptBuilder.AppendLine(ResolveContentRecursive(userFile, parameterMap));
                }
            }
            return userPromptBuilder.ToString();
        }


        /// <summary>
        /// Resolves a user file in three steps: its nested files, then its own template, then its
        /// placeholders. One nestedResolved map is shared by the whole tree. A placeholder can
        /// therefore reference any file resolved earlier in depth-first order, not only its direct
        /// children. If a file name repeats, the later content wins.
        /// </summary>
        private string ResolveContentRecursive(PromptUserFileModel file, Dictionary<string, string> parameterMap, Dictionary<string, string> nestedResolved = null)
        {
            // Only the top-level call creates the map; recursive calls add to it.
            if (nestedResolved == null)
                nestedResolved = new Dictionary<string, string>();

            // Resolve nested files first
            if (file.Files != null)
            {
                foreach (var nested in file.Files)
                {
                    string resolvedNested = ResolveContentRecursive(nested, parameterMap, nestedResolved);
                    // The key is "$" plus the file name and is case-sensitive. It must match the
                    // "$Name" entries in Placeholders.
                    nestedResolved["$" + nested.FileName] = resolvedNested;
                }
            }

            // Load content for this file
            string content = mPromptHelper.GetPrompt(file.FileName + ".txt");

            // Hydrate placeholders for this file
            if (file.Placeholders != null)
            {
                // A file without placeholders is returned unchanged, so its braces are never read
                // as format items.
                content = ReplacePlaceholders(content, file.Placeholders, nestedResolved, parameterMap);
            }

            return content;
        }

        /// <summary>
        /// Gets the system prompt content for the specified area and prompt key by resolving all of its associated system files into a single instruction body.
        /// </summary>
        public string GetSystemPrompt(string area, string promptKey)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));

            var promptModel = GetPromptModel(area, promptKey);
            if (promptModel == null) return null;

            var systemPromptBuilder = new StringBuilder();
            if (promptModel.System.Files != null)
            {
                foreach (var systemFile in promptModel.System.Files)
                {
                    // Each file, including the last, is followed by a line break and then the
                    // helper's section separator.
                    systemPromptBuilder.AppendLine(mPromptHelper.GetPrompt(systemFile.FileName + ".txt"));
                    systemPromptBuilder.Append(mPromptHelper.GetNewSection());
                }
            }

            return systemPromptBuilder.ToString();
        }

        /// <summary>
        /// Gets the system prompt content for the specified file names by resolving each file into a single instruction body.
        /// </summary>
        public string GetSystemPrompt(IEnumerable<string> fileNames)
        {
            if (fileNames == null) throw new ArgumentNullException(nameof(fileNames));

            var systemPromptBuilder = new StringBuilder();
            foreach (var fileName in fileNames)
            {
                // Blank names are skipped. Sections keep the order of fileNames.
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    systemPromptBuilder.AppendLine(mPromptHelper.GetPrompt(fileName + ".txt"));
                    systemPromptBuilder.Append(mPromptHelper.GetNewSection());
                }
            }

            return systemPromptBuilder.ToString();
        }

        /// <summary>
        /// Gets the system prompt file names (ids) for the specified area and prompt key.
        /// </summary>
        public IEnumerable<string> GetSystemPromptNames(string area, string promptKey)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));

            var promptModel = GetPromptModel(area, promptKey);
            if (promptModel == null) return null;

            // Evaluated lazily. Names come in config order without .txt, which
            // GetSystemPrompt(IEnumerable<string>) adds back.
            return promptModel.System.Files.Select(f => f.FileName);
        }

        /// <summary>
        /// Gets the RM prompt identifier for the specified area and prompt key.
        /// </summary>
        public string GetPromptId(string area, string promptKey)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));

            var promptModel = GetPromptModel(area, promptKey);
            if (promptModel == null) return null;

            return promptModel.RMPromptId;
        }

        /// <summary>
        /// Gets the version of the loaded prompt configuration.
        /// </summary>
        public string GetPromptsVersion()
        {
            // No version is reported while PromptMap is null.
            if (ConfigModel.PromptMap == null) return null;

            return ConfigModel.Version;
        }

        /// <summary>
        /// Gets the classifier file ids for the specified prompt key and requested file names.
        /// </summary>
        public IEnumerable<string> GetClassifierFileIds(string promptKey, params string[] fileNames)
        {
            if (fileNames == null) throw new ArgumentNullException(nameof(fileNames));
            // An empty request returns before the cache is built.
            if (fileNames.Length == 0) return Array.Empty<string>();

            // Built on first use. If ClassifierFileMap is null the cache stays null, and the build
            // is tried again on every call.
            if (mClassifierFilesIdByNameCache == null)
            {
                InitializeClassifierFiles();
            }

            if (mClassifierFilesIdByNameCache == null || mClassifierFilesIdByNameCache.Count == 0)
            {
                return Array.Empty<string>();
            }

            // Taken from the first prompt with this key in any area. If two areas share a key, the
            // area listed first decides.
            var classifierKey = GetClassifierKey(promptKey);
            if (string.IsNullOrWhiteSpace(classifierKey))
            {
                return Array.Empty<string>();
            }

            if (!mClassifierFilesIdByNameCache.TryGetValue(classifierKey, out var classifierFilesIdByName) || classifierFilesIdByName == null)
            {
                return Array.Empty<string>();
            }

            var classifierFiles = new List<string>(fileNames.Length);
            // Ids come back in the requested order, and names are compared ignoring case. Blank
            // names are skipped silently; unknown names are logged and skipped. The result can be
            // shorter than fileNames, and a repeated name gives a repeated id.
            foreach (var modelName in fileNames)
            {
                if (string.IsNullOrWhiteSpace(modelName)) continue;

                if (classifierFilesIdByName.TryGetValue(modelName, out var id))
                {
                    classifierFiles.Add(id);
                }
                else
                {
                    mLogger.LogError<PromptMapService>(RuntimeLoggerConsts.AI, $"Classifier file id not found for file '{modelName}'.");
                }
            }

            return classifierFiles;
        }

        /// <summary>
        /// Gets the required classifier file names for the specified prompt key based on the classifier key mapping in the configuration.
        /// </summary>
        public IEnumerable<string> GetRequiredClassifierFiles(string promptKey)
        {
            // This reads ClassifierFileMap directly rather than the id cache. Files without an Id,
            // or in groups the cache left out, still appear here.
            string classifierKey = GetClassifierKey(promptKey);

            if (string.IsNullOrWhiteSpace(classifierKey)) return Array.Empty<string>();

            // Find the classifier group by ClassifierKey using a case-insensitive match from the classifierFileMap
            var group = ConfigModel.ClassifierFileMap
                ?.FirstOrDefault(g => g.ClassifierKey.EqualsIgnoreCase(classifierKey));

            if (group == null) return Array.Empty<string>();

            // Return only files marked as IsRequired == true
            return group.Files
                .Where(f => f.IsRequired)
                .Select(f => f.FileName);
        }


        /// <summary>
        /// Gets classifier file names for the specified prompt key, combining required files with files matching the given app type.
        /// </summary>
        public IEnumerable<string> GetClassifierFilesByAppType(string promptKey, string appType)
        {
            // A file with a blank AppType is included only when it is required. AppType is
            // compared ignoring case. Example: A (required), B (AppType Web) and C (AppType
            // Desktop), asked with "web", give A and B.
            string classifierKey = GetClassifierKey(promptKey);

            if (string.IsNullOrWhiteSpace(classifierKey)) return Array.Empty<string>();

            // Find the classifier group by ClassifierKey using a case-insensitive match from the classifierFileMap
            var group = ConfigModel.ClassifierFileMap
                ?.FirstOrDefault(g => g.ClassifierKey.EqualsIgnoreCase(classifierKey));

            if (group == null) return Array.Empty<string>();

            // Return required files and files matching the app type
            return group.Files
                .Where(f => f.IsRequired || (!string.IsNullOrWhiteSpace(f.AppType) && f.AppType.EqualsIgnoreCase(appType)))
                .Select(f => f.FileName);
        }

        /// <summary>
        /// Gets all classifier file names for the specified prompt key based on the matching classifier key group.
        /// </summary>
        public IEnumerable<string> GetAllClassifierFileNames(string promptKey)
        {
            string classifierKey = GetClassifierKey(promptKey);

            if (string.IsNullOrWhiteSpace(classifierKey)) return Array.Empty<string>();

            // Find the classifier group by ClassifierKey using a case-insensitive match from the classifierFileMap
            var group = ConfigModel.ClassifierFileMap
                ?.FirstOrDefault(g => g.ClassifierKey.EqualsIgnoreCase(classifierKey));

            if (group == null) return Array.Empty<string>();

            // Includes files without an Id, which GetClassifierFileIds would log as not found.
            return group.Files.Select(f => f.FileName);
        }

        /// <summary>
        /// Gets the AI model for the specified area and prompt key, using the prompt-specific model when available and otherwise falling back to the default model.
        /// </summary>
        public string GetAIModel(string area, string promptKey)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));

            // DefaultModel can be null when the config does not set it. A blank per-prompt Model
            // falls back to it.
            string model = ConfigModel.DefaultModel;

            var promptModel = GetPromptModel(area, promptKey);
            if (promptModel != null && !string.IsNullOrWhiteSpace(promptModel.Model))
            {
                model = promptModel.Model;
            }

            return model;
        }
        /// <summary>
        /// Return whether the masking step should be skipped or not for the given area and prompt key.
        /// </summary>
        public bool ShouldSkipDataMasking(string area, string promptKey)
        {
            if (string.IsNullOrWhiteSpace(area)) throw new ArgumentNullException(nameof(area));
            if (string.IsNullOrWhiteSpace(promptKey)) throw new ArgumentNullException(nameof(promptKey));

            bool skipDataMasking = ConfigModel.SkipDataMasking;

            var promptModel = GetPromptModel(area, promptKey);
            if (promptModel != null)
            {
                // Null inherits the config-wide flag. An explicit false on the prompt overrides a
                // config-wide true.
                if (promptModel.SkipDataMasking.HasValue)
                {
                    skipDataMasking = promptModel.SkipDataMasking.Value;
                }
            }

            return skipDataMasking;
        }

        #region Helpers

        /// <summary>
        /// Gets the maximum number of tokens supported per prompt from the loaded configuration.
        /// </summary>
        public int GetMaxTokens()
        {
            // 128000 when the config omits it or the loader returned no model.
            return ConfigModel.MaxTokens;
        }

        /// <summary>
        /// Gets the prompt model for the specified area and prompt key from the loaded configuration.
        /// </summary>
        private PromptModel GetPromptModel(string area, string promptKey)
        {
            if (ConfigModel.PromptMap == null) return null;

            // Several maps may share one area. They are searched in list order, and the first
            // matching prompt wins.
            var areaMaps = ConfigModel.PromptMap.Where(p => p.Area == area);
            foreach (var map in areaMaps)
            {
                var prompt = map.Prompts.FirstOrDefault(p => p.PromptKey.EqualsIgnoreCase(promptKey));
                if (prompt != null)
                {
                    return prompt;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces each placeholder literal in the prompt content according to the requested placeholder list by resolving either nested file content or a parameter value from the supplied parameter map.
        /// </summary>
        private string ReplacePlaceholders(string content, List<string> placeholders, Dictionary<string, string> nestedResolved, Dictionary<string, string> parameterMap)
        {
            // Values are collected by position: the Nth placeholder fills {N-1} in the template.
            // Example: ["{{name}}", "$Header"] with name=Ann turns "Hi {0}\n{1}" into "Hi Ann"
            // followed by Header's resolved text.
            var resolvedParams = new List<string>();
            string value = string.Empty;
            foreach (var ph in placeholders)
            {
                // Entries starting with $ are looked up with the $ kept. All other entries must be
                // wrapped in {{ }}.
                if (ph.StartsWithIgnoreCase("$"))
                {
                    // Already resolved nested file - add only the content string
                    if (!nestedResolved.TryGetValue(ph, out value))
                        throw new Exception($"Missing value for nested placeholder '{ph}'");

                    resolvedParams.Add(value);
                }
                else
                {
                    // Regular placeholder - strip {{}} and add plain string
                    var cleanKey = Regex.Match(ph, @"{{(.*?)}}").Groups[1].Value;

                    // The key is the text between the first {{ and }}; for example, {{userName}}
                    // looks up userName. A missing key throws instead of leaving a gap.
                    if (!parameterMap.TryGetValue(cleanKey, out value))
                        throw new Exception($"Missing value for placeholder '{cleanKey}'");

                    resolvedParams.Add(value);
                }
            }

            // string.Format treats every brace in the template as format syntax. Literal braces
            // must be doubled, and each index must be below the placeholder count, or a
            // FormatException is thrown. Inserted values are not scanned again.
            return string.Format(content, resolvedParams.ToArray());   // only plain strings passed
        }

        /// <summary>
        /// Gets the classifier key defined for the specified prompt key from the loaded configuration.
        /// </summary>
        private string GetClassifierKey(string promptKey)
        {
            // Searches every area, unlike GetPromptModel. Returns the first match's ClassifierKey,
            // which may be null.
            if (ConfigModel.PromptMap == null)
                return null;

            foreach (var map in ConfigModel.PromptMap)
            {
                var prompt = map.Prompts?.FirstOrDefault(p => p.PromptKey.EqualsIgnoreCase(promptKey));
                if (prompt != null)
                {
                    return prompt.ClassifierKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads classifier file metadata from configuration into keyed caches for fast lookups of classifier file ids.
        /// </summary>
        private void InitializeClassifierFiles()
        {
            if (ConfigModel.ClassifierFileMap == null) return;

            // Both levels ignore case, so classifier keys and file names are looked up
            // case-insensitively.
            var classifierIdsMap = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            foreach (var group in ConfigModel.ClassifierFileMap)
            {
                // Groups with a blank key or no file list are left out, so lookups for them return
                // no ids.
                if (string.IsNullOrWhiteSpace(group.ClassifierKey) || group.Files == null)
                {
                    continue;
                }

                var idByFileName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var file in group.Files)
                {
                    // Files with no name or no id are skipped. For a duplicate name the first
                    // entry is kept.
                    if (string.IsNullOrWhiteSpace(file.FileName) || string.IsNullOrWhiteSpace(file.Id) || idByFileName.ContainsKey(file.FileName))
                    {
                        continue;
                    }

                    idByFileName.Add(file.FileName, file.Id);
                }

                // A later group whose key is equal ignoring case replaces the earlier one.
                classifierIdsMap[group.ClassifierKey] = idByFileName;
            }

            // Stored only after the build completes, so a partly built map is never published.
            mClassifierFilesIdByNameCache = classifierIdsMap;
        }

        /// <summary>
        /// Gets the prompt map configuration model, initializing it once from the loader service when not already cached.
        /// </summary>
        private PromptMapConfigModel ConfigModel
        {
            get
            {
                // Loaded once; later changes to the config are not seen by this instance.
                if (mPromptMapConfigModel != null)
                {
                    return mPromptMapConfigModel;
                }
                mPromptMapConfigModel = mPromptMapLoaderService.GetModel();
                // A null result becomes an empty model. The loader is then not called again, and
                // callers get the defaults: empty lists and MaxTokens 128000.
                if (mPromptMapConfigModel == null)
                {
                    mPromptMapConfigModel = new PromptMapConfigModel();
                }
                return mPromptMapConfigModel;
            }
        }
        /// <summary>
        /// The prompt map loader service.
        /// </summary>
        private readonly IPromptMapLoaderService mPromptMapLoaderService;

        /// <summary>
        /// The prompt helper.
        /// </summary>
        private readonly IPromptHelper mPromptHelper;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// The prompt map config model.
        /// </summary>
        private PromptMapConfigModel mPromptMapConfigModel;

        /// <summary>
        /// Cached mapping of classifier key to its file-name-to-file-id collection in the order defined in configuration.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> mClassifierFilesIdByNameCache;
        #endregion
    }
}
