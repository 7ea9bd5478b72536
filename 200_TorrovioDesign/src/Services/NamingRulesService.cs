/*
 * Turns type names and user-entered names into names that satisfy naming rules read through the
 * configuration service. Load stores the rules in mNamingRules and its success flag in mLoaded.
 * Initialize loads only if no load has succeeded yet, while Reload always re-reads. Until a load
 * succeeds, every GetValidName overload returns an empty string. Names go through ValidateName,
 * which applies the configured substring replacements and then keeps only characters accepted by
 * IsValidChar; the type-based overloads also add a base name and a prefix.
 */
using System;
using System.ComponentModel.Design;
using System.Text;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(INamingRulesService), ServiceType.Mixed, SupportedContainers.Component | SupportedContainers.Studio)]
    public class NamingRulesService : INamingRulesService, Torrovio.RaltaRix.IStartupInitialization
    {
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private readonly ITypeResolutionService mTypeResolutionService;

        private Models.NamingRules mNamingRules;
        /// <summary>
        /// Set by each Load to that load's result; a failed Reload turns it back to false, so the
        /// GetValidName overloads return empty strings until a later load succeeds.
        /// </summary>
        private bool mLoaded;

        public NamingRulesService(
            IConfigurationService configurationService, ILogger logger,
            ITypeResolutionService typeResolutionService)
        {
            this.mConfigurationService = configurationService;
            this.mLogger = logger;
            this.mTypeResolutionService = typeResolutionService;
        }

        #region INamingRulesService Members

        /// <summary>
        /// Reads the rules object directly without checking mLoaded, so it depends on a load having
        /// assigned mNamingRules.
        /// </summary>
        public int MaxNameLength => mNamingRules.MaxNameLength;

        public void Initialize()
        {
            // A failed earlier load leaves mLoaded false, so the next Initialize tries again.
            if (!mLoaded)
            {
                Load();
            }
        }

        /// <summary>
        /// Reload the persisted values
        /// </summary>
        public void Reload()
        {
            Load();
        }

        /// <summary>
        /// Returns a valid name for the Type following the NamingRules.
        /// </summary>
        /// <param name="type">Type of control</param>
        /// <returns>String representing a valid name for the given type.</returns>
        public string GetValidName(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (!mLoaded)
            {
                // Returns an empty string rather than the raw type name when no rules are loaded.
                return string.Empty;
            }

            // Get the valid base name

            return ValidateName(GetBaseName(type));
        }

        /// <summary>
        /// Validates whether the new name is valid.  If not, attempts to make it valid...
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetValidName(string name, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (name == null)
            {
                name = string.Empty;
            }

            if (!mLoaded)
            {
                return string.Empty;
            }

            string prefix = GetPrefix(type);
            string validName = ValidateName(name);

            // If validation removes everything (a name made only of punctuation, say), the result
            // is derived from the type instead, and that path adds no prefix.
            if (validName == string.Empty)
            {
                return GetValidName(type);
            }

            // Strips a prefix the caller already typed so it is not doubled: with prefix "btn",
            // "btnOk" becomes "Ok" and then "btnOk" again, and "Ok" also yields "btnOk". An empty
            // prefix gives index 0 and removes nothing.
            int prefixIndex = validName.IndexOf(prefix);
            if (prefixIndex == 0)
            {
                validName = validName.Remove(prefixIndex, prefix.Length);
            }

            return prefix + validName;
        }

        /// <summary>
        /// Returns a string, applying naming rules to include only valid characters. 
        /// Used for non-controls such as projects.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetValidName(string name)
        {
            // Unlike the two-argument overload, null or empty input returns an empty string here
            // rather than a generated name.
            if (string.IsNullOrEmpty(name) || !mLoaded)
            {
                return string.Empty;
            }
            return ValidateName(name);
        }

        /// <summary>
        /// indicates whether the name contains only valid chars
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsValidName(string name)
        {
            return InternalValidateName(name);
        }

        /// <summary>
        /// Strips invalid chars from the name and returns a string containing only valid TARs chars
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string StripInvalidChars(string name)
        {
            // Whitespace-only input gives an empty string, but spaces inside a name survive
            // because IsValidChar accepts space separators.
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // string builder to hold filtered text.
            StringBuilder sb = new StringBuilder(name.Length);

            for (int i = 0; i < name.Length; i++)
            {
                // flter character if invalid and add to string builder
                char c = name[i];

                if (IsValidChar(c))
                {
                    sb.Append(c);
                }
            }

            // return valid string
            return sb.ToString();
        }

        #endregion

        #region Happy Private Helpers

        private void Load()
        {
            // The out parameter is assigned by the call, and its boolean result becomes mLoaded.
            mLoaded = mConfigurationService.Load(out mNamingRules);
            if (!mLoaded)
            {
                mLogger.LogError<NamingRulesService>(StudioLoggerConsts.DESIGN, "Error loading NamingRules.json. Ensure the file exists in AppData.");
            }
        }

        private string GetBaseName(Type type)
        {
            string baseName = type.Name;
            // Inherited attributes count too, so a subclass without its own DesignNameAttribute
            // uses its base class's BaseName instead of its own type name.
            var designNameAttribute = type.GetCustomAttributes(typeof(DesignNameAttribute), true);
            if (designNameAttribute.Length > 0 && designNameAttribute[0] is DesignNameAttribute)
            {
                baseName = ((DesignNameAttribute)designNameAttribute[0]).BaseName;
            }

            return baseName;
        }

        private string GetPrefix(Type type)
        {
            string prefix;
            // An exact match on the full type name wins. Otherwise the first key that resolves to
            // a base class or interface of the type gives the prefix, in the order the keys are
            // enumerated. Keys the resolution service cannot resolve are skipped, and no match
            // means an empty prefix.
            if (!mNamingRules.PrefixFromTypeName.TryGetValue(type.FullName, out prefix))
            {
                prefix = string.Empty;
                foreach (string tn in mNamingRules.PrefixFromTypeName.Keys)
                {
                    Type t = mTypeResolutionService.GetType(tn, false);
                    if ((t != null) && t.IsAssignableFrom(type))
                    {
                        prefix = mNamingRules.PrefixFromTypeName[tn];
                        break;
                    }
                }
            }
            return prefix;
        }

        private string ValidateName(string baseName)
        {
            var replaceInvalidStrings = new System.Collections.Generic.List<string>();
            var copyReplaceInvalidStrings = new System.Collections.Generic.List<string>();
            // Collects the invalid strings present in the name, keeping only the longest where one
            // contains another. With keys "#" and "##" and the name "a##b", only "##" is kept,
            // whichever key comes first, so its own replacement applies instead of "#" being
            // replaced twice.
            foreach (string invalidString in mNamingRules.ReplaceStringFromInvalidString.Keys)
            {
                if (baseName.IndexOf(invalidString) > -1)
                {
                    copyReplaceInvalidStrings.Clear();
                    bool add = true;
                    foreach (string s in replaceInvalidStrings)
                    {
                        // An already kept string contains this one, so this one is dropped.
                        if (s.IndexOf(invalidString) > -1)
                        {
                            add = false;
                            break;
                        }
                        else if (invalidString.IndexOf(s) > -1)
                        {
                            // This string contains a kept one, so the shorter one is marked for
                            // removal once the loop ends, since the list cannot change while it is
                            // being enumerated.
                            copyReplaceInvalidStrings.Add(s);
                        }
                    }

                    foreach (string s in copyReplaceInvalidStrings)
                    {
                        replaceInvalidStrings.Remove(s);
                    }

                    if (add) replaceInvalidStrings.Add(invalidString);
                }
            }

            foreach (string invalidString in replaceInvalidStrings)
            {
                string validString = mNamingRules.ReplaceStringFromInvalidString[invalidString];
                // An empty key would match any name, and string.Replace throws on an empty old
                // value, so such keys are skipped.
                if (invalidString.Length > 0)
                {
                    baseName = baseName.Replace(invalidString, validString);
                }
            }

            // Stripping runs after the replacements, so any invalid characters produced by a
            // replacement are still removed.
            baseName = StripInvalidChars(baseName);
            return baseName;
        }

        protected bool InternalValidateName(string name)
        {
            // Make sure we don't have an empty string
            if (string.IsNullOrWhiteSpace(name))
            {
                // Null, empty and whitespace-only names are invalid, even though a space inside a
                // name is allowed.
                return false;
            }

            // iterate through each char to validate that only legal chars are contained
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                if (!IsValidChar(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Indicates whether the specific char is a valid char for use in naming
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        protected internal static bool IsValidChar(char ch)
        {
            // Underscore and hyphen are the only characters outside the listed Unicode categories
            // that pass. Letters in other categories (modifier or other letters) are rejected, as
            // are punctuation and symbols.
            if (ch == '_' || ch == '-')
            {
                return true;
            }

            var cat = char.GetUnicodeCategory(ch);

            if (cat == System.Globalization.UnicodeCategory.UppercaseLetter
                || cat == System.Globalization.UnicodeCategory.LowercaseLetter
                || cat == System.Globalization.UnicodeCategory.LetterNumber
                || cat == System.Globalization.UnicodeCategory.TitlecaseLetter
                || cat == System.Globalization.UnicodeCategory.DecimalDigitNumber
                || cat == System.Globalization.UnicodeCategory.SpaceSeparator)
            {
                return true;
            }

            return false;
        }
        #endregion

    }
}
