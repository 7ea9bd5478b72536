/*
 * Root prompt map configuration: version, default model, masking default, token limit, areas and
 * classifier groups; PromptMapService loads it once and caches it.
 */
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    [Configuration("PromptMapConfig", ConfigurationLocation.Both, ConfigurationBehavior.Merge, MustExist = false)]
    public class PromptMapConfigModel
    {
        public string Version { get; set; }
        public DateTime LastUpdated { get; set; }
        public string DefaultModel { get; set; }
        public bool SkipDataMasking { get; set; }
        /// <summary>
        /// GetMaxTokens returns this unchanged; the default applies when configuration omits it.
        /// </summary>
        public int MaxTokens { get; set; } = 128000;
        public List<PromptMapModel> PromptMap { get; set; } = new List<PromptMapModel>();
        public List<ClassifierFileGroupModel> ClassifierFileMap { get; set; } = new List<ClassifierFileGroupModel>();
    }
}
