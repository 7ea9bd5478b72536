/*
 * Keeps the script editor's display options in a ScriptConfigurationComponent and exposes them to
 * the settings manager under the provider name "Editor". The first call to GetConfiguration,
 * SaveConfiguration or GetSettings registers with the settings manager. That registration returns
 * the stored values, and each recognized key that parses overrides the matching default on
 * Configuration. GetSettings rebuilds the key-value form from Configuration on each call.
 * SaveConfiguration replaces Configuration and then calls the manager's Save.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Models;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IScriptSettingsProvider), ServiceType.Studio, SupportedContainers.Design | SupportedContainers.Studio)]
    public class ScriptSettingsProvider : IScriptSettingsProvider, ISettingsProvider
    {
        #region Members
        /// <summary>
        /// The dictionary returned at registration. It is read once to seed Configuration and never
        /// written afterwards.
        /// </summary>
        private IDictionary<string, object> mSettings;
        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// Set before RegisterProvider is called, so a call back into this provider during
        /// registration returns at once instead of registering again.
        /// </summary>
        private bool mInitialized = false;

        /// <summary>
        /// These keys are shared between GetSettings and Initialize. Renaming one would leave
        /// earlier stored values unread.
        /// </summary>
        protected internal const string FONT_SIZE_SCRIPT_SETTING = "FontSize";
        protected internal const string LINE_MODIFICATION_SCRIPT_SETTING = "LineModifications";
        protected internal const string LINE_NUMBER_SCRIPT_SETTING = "LineNumbers";
        protected internal const string OUTLINING_SCRIPT_SETTING = "Outlining";
        protected internal const string SCROLLBAR_ANNOTATION_SCRIPT_SETTING = "ScrollbarAnnotation";
        protected internal const string WORD_WRAP_SCRIPT_SETTING = "WordWrap";
        protected internal const string EDITOR_SETTINGS = "Editor";
        #endregion

        public ScriptSettingsProvider(ISettingsManager settingsManager)
        {
            this.mSettingsManager = settingsManager;
        }

        /// <summary>
        /// Starts with the component's own defaults and is replaced wholesale by SaveConfiguration.
        /// </summary>
        public ScriptConfigurationComponent Configuration { get; private set; } = new ScriptConfigurationComponent();

        #region IScriptSettingsProvider
        public ScriptConfigurationComponent GetConfiguration()
        {
            Initialize();
            return this.Configuration;
        }

        public void SaveConfiguration(ScriptConfigurationComponent configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            // Registers first, so the manager knows this provider before Save is asked for.
            Initialize();
            Configuration = configuration;
            mSettingsManager.Save();
        }
        #endregion

        #region ISettingsProvider
        /// <summary>
        /// The name of this provider (similar to UIKeys).
        /// </summary>
        public string Name => EDITOR_SETTINGS;

        /// <summary>
        /// Get a dictionary of settings for this provider.  The keys and values 
        /// in the dictionary must be primitives.
        /// </summary>
        /// <returns>A dictionary of settings for this provider.</returns>
        public IDictionary<string, object> GetSettings()
        {
            Initialize();
            // A new dictionary on each call, filled from the current Configuration under the same
            // keys Initialize reads, so saved values load back on the next registration.
            var settings = new Dictionary<string, object>
            {
                { FONT_SIZE_SCRIPT_SETTING, this.Configuration.FontSize },
                { LINE_MODIFICATION_SCRIPT_SETTING, this.Configuration.LineModifications },
                { LINE_NUMBER_SCRIPT_SETTING, this.Configuration.LineNumbers },
                { OUTLINING_SCRIPT_SETTING, this.Configuration.Outlining },
                { SCROLLBAR_ANNOTATION_SCRIPT_SETTING, this.Configuration.ScrollbarAnnotation },
                { WORD_WRAP_SCRIPT_SETTING, this.Configuration.WordWrap }
            };
            return settings;
        }

        /// <summary>
        /// Runs once. A null dictionary from the manager becomes an empty one. Otherwise each known
        /// key is parsed from its ToString form, and a missing or unparsable entry leaves that
        /// option at its default. For example, a stored "14" sets FontSize to 14, while "True" or
        /// "true" sets a flag.
        /// </summary>
        private void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            mInitialized = true;
            this.mSettings = this.mSettingsManager.RegisterProvider(this);
            if (this.mSettings == null)
            {
                this.mSettings = new Dictionary<string, object>();
            }
            else
            {
                // A value such as "abc" fails the parse, so FontSize keeps its default.
                if (this.mSettings.ContainsKey(FONT_SIZE_SCRIPT_SETTING) && int.TryParse(this.mSettings[FONT_SIZE_SCRIPT_SETTING].ToString(), out var fontSize))
                {
                    this.Configuration.FontSize = fontSize;
                }

                if (this.mSettings.ContainsKey(LINE_MODIFICATION_SCRIPT_SETTING) && bool.TryParse(this.mSettings[LINE_MODIFICATION_SCRIPT_SETTING].ToString(), out var lineModifications))
                {
                    this.Configuration.LineModifications = lineModifications;
                }

                if (this.mSettings.ContainsKey(LINE_NUMBER_SCRIPT_SETTING) && bool.TryParse(this.mSettings[LINE_NUMBER_SCRIPT_SETTING].ToString(), out var lineNumbers))
                {
                    this.Configuration.LineNumbers = lineNumbers;
                }

                if (this.mSettings.ContainsKey(OUTLINING_SCRIPT_SETTING) && bool.TryParse(this.mSettings[OUTLINING_SCRIPT_SETTING].ToString(), out var outlining))
                {
                    this.Configuration.Outlining = outlining;
                }

                if (this.mSettings.ContainsKey(SCROLLBAR_ANNOTATION_SCRIPT_SETTING) && bool.TryParse(this.mSettings[SCROLLBAR_ANNOTATION_SCRIPT_SETTING].ToString(), out var scrollbarAnnotation))
                {
                    this.Configuration.ScrollbarAnnotation = scrollbarAnnotation;
                }

                if (this.mSettings.ContainsKey(WORD_WRAP_SCRIPT_SETTING) && bool.TryParse(this.mSettings[WORD_WRAP_SCRIPT_SETTING].ToString(), out var wordWrap))
                {
                    this.Configuration.WordWrap = wordWrap;
                }
            }
        }
        #endregion
    }
}
