/*
 * Reads and writes the Autopilot section of the user's configuration and exposes its values as
 * typed properties. Every getter and every save goes through GetModel. GetModel loads the section
 * once, creates a default when none is stored, repairs an empty or unknown model name and forces
 * the confidence thresholds into valid, strictly increasing ranges before caching the result. The
 * save methods compare the incoming values with the cached model and return early when nothing
 * changed. Otherwise they change the cache and call Save, which writes the Autopilot section into
 * the existing config file. Colors are stored as hex strings, converted in both directions by one
 * shared converter.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.AI;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotConfigurationService), ServiceType = ServiceType.Singleton)]
    public class AutopilotConfigurationService : IAutopilotConfigurationService
    {
        #region Private members

        private readonly IConfigurationService mConfigurationService;
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;

        // We cache the model
        private AutopilotConfigModel mModel;

        /// <summary>
        /// Static and shared by CreateColor and FormatHexColor, so reading and writing colors use
        /// the same hex format.
        /// </summary>
        private static readonly HexColorTypeConverter mHexColorConverter = new();

        #endregion

        #region Constructor(s)

        public AutopilotConfigurationService(IConfigurationService configurationService, IPersistenceService persistenceService, ISerializerService serializerService)
        {
            mConfigurationService = configurationService;
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
        }

        #endregion

        #region IAutopilotConfigurationService implementation

        public bool IsEnabled
        {
            get { return GetModel().Enabled; }
        }

        public string Model
        {
            get { return GetModel().Model; }
        }

        public ConfirmationVerbosity ConfirmationVerbosity
        {
            get { return GetModel().ConfirmationVerbosity; }
        }

        /// <summary>
        /// Values returned by the threshold properties come from the model as GetModel first
        /// normalized it: High 3 to 100, Medium 2 to 99, Low 1 to 98, with Low below Medium below
        /// High.
        /// </summary>
        public int HighConfidenceThreshold
        {
            get { return GetModel().HighConfidenceThreshold; }
        }
        
        public int MediumConfidenceThreshold
        {
            get { return GetModel().MediumConfidenceThreshold; }
        }
        
        public int LowConfidenceThreshold
        {
            get { return GetModel().LowConfidenceThreshold; }
        }

        public int PageTransitionEventWait
        {
            get { return GetModel().PageTransitionEventWait; }
        }

        public int PageTransitionMaxWait
        {
            get { return GetModel().PageTransitionMaxWait; }
        }

        public Color WindowsApplicationHighlightColor
        {
            // A stored value that is empty, whitespace or unparsable falls back to the default hex
            // passed here, instead of throwing.
            get => CreateColor(GetModel().WindowsApplicationHighlightColor, "0x66CDAA");
        }

        public Color WebApplicationHighlightColor
        {
            get => CreateColor(GetModel().WebApplicationHighlightColor, "0x66CDAA");
        }

        public Color TextApplicationHighlightColor
        {
            get => CreateColor(GetModel().TextApplicationHighlightColor, "0x66CDAA");
        }

        public Color WindowsApplicationTextColor
        {
            get => CreateColor(GetModel().WindowsApplicationTextColor, "0xFFFFFF");
        }

        public Color WebApplicationTextColor
        {
            get => CreateColor(GetModel().WebApplicationTextColor, "0xFFFFFF");
        }

        public Color TextApplicationTextColor
        {
            get => CreateColor(GetModel().TextApplicationTextColor, "0xFFFFFF");
        }

        public void SaveModel(string model)
        {
            // A null or an empty name both throw ArgumentNullException.
            if (String.IsNullOrEmpty(model))
                throw new ArgumentNullException(nameof(model));

            AutopilotConfigModel config = GetModel();

            // We don't need to save the model if it is the same as the current one
            if(model.Equals(config.Model, StringComparison.OrdinalIgnoreCase))
                return;

            // A new name must appear in AutopilotModelConstants.Models, compared ignoring case;
            // anything else throws ApplicationException and leaves the cache unchanged.
            if(!AutopilotModelConstants.Models.Contains(model, StringComparer.OrdinalIgnoreCase))
                throw new ApplicationException("Unsupported model: " + model);

            // Stored with the caller's casing, since both checks above ignore case.
            config.Model = model;

            Save();
        }

        public void SaveOptionsConfiguration(AutopilotOptionsModel options)
        {
            if(options == null)
                throw new ArgumentNullException(nameof(options));
            
            AutopilotConfigModel config = GetModel();

            // When all five option values already match the cache, the file is not touched.
            if (config.ConfirmationVerbosity == options.ConfirmationVerbosity &&
                config.HighConfidenceThreshold == options.HighConfidenceThreshold &&
                config.MediumConfidenceThreshold == options.MediumConfidenceThreshold &&
                config.PageTransitionEventWait == options.PageTransitionEventWait &&
                config.PageTransitionMaxWait == options.PageTransitionMaxWait)
            {
                return;
            }
            
            // Values are copied as given and not clamped here. GetModel returns this same cached
            // instance without clamping again, so clamping applies only when the section is loaded
            // again.
            config.ConfirmationVerbosity = options.ConfirmationVerbosity;
            config.HighConfidenceThreshold = options.HighConfidenceThreshold;
            config.MediumConfidenceThreshold = options.MediumConfidenceThreshold;
            config.PageTransitionEventWait = options.PageTransitionEventWait;
            config.PageTransitionMaxWait = options.PageTransitionMaxWait;

            Save();
        }

        public void SaveHighlightColorsConfiguration(AutopilotHighlightColorsModel colors)
        {
            if(colors == null)
                throw new ArgumentNullException(nameof(colors));

            // Each color is converted to its hex string first, so the comparison below is plain
            // string equality against the stored strings.
            string windowsHighlightHex = FormatHexColor(colors.WindowsApplicationHighlightColor);
            string webHighlightHex = FormatHexColor(colors.WebApplicationHighlightColor);
            string textHighlightHex = FormatHexColor(colors.TextApplicationHighlightColor);
            string windowsTextHex = FormatHexColor(colors.WindowsApplicationTextColor);
            string webTextHex = FormatHexColor(colors.WebApplicationTextColor);
            string textTextHex = FormatHexColor(colors.TextApplicationTextColor);

            AutopilotConfigModel config = GetModel();
            // Uses ordinal string equality, so a stored value that differs from the converter's
            // output only in letter case or format counts as a change and triggers a save.
            if (config.WindowsApplicationHighlightColor == windowsHighlightHex &&
                config.WebApplicationHighlightColor == webHighlightHex &&
                config.TextApplicationHighlightColor == textHighlightHex &&
                config.WindowsApplicationTextColor == windowsTextHex &&
                config.WebApplicationTextColor == webTextHex &&
                config.TextApplicationTextColor == textTextHex)
            {
                return;
            }

            config.WindowsApplicationHighlightColor = windowsHighlightHex;
            config.WebApplicationHighlightColor = webHighlightHex;
            config.TextApplicationHighlightColor = textHighlightHex;
            config.WindowsApplicationTextColor = windowsTextHex;
            config.WebApplicationTextColor = webTextHex;
            config.TextApplicationTextColor = textTextHex;

            Save();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// After the first call this returns the cached instance, so loading and normalizing happen
        /// only once per service instance, and every caller shares and mutates that one object.
        /// </summary>
        private AutopilotConfigModel GetModel()
        {
            if (mModel != null)
                return mModel;
            
            // Load configuration, create default if it doesn't exist
            if (!mConfigurationService.Load<AutopilotConfigModel>("Autopilot", out mModel))
            {
                mModel = new AutopilotConfigModel();
            }
            
            // Make sure we have a valid model
            if (String.IsNullOrEmpty(mModel.Model))
            {
                // An empty name and a name outside AutopilotModelConstants.Models, compared
                // ignoring case, both receive this same built-in default.
                mModel.Model = "gpt-4o";
            }
            else if (!AutopilotModelConstants.Models.Contains(mModel.Model, StringComparer.OrdinalIgnoreCase))
            {
                // If the model is not supported, then default to gpt-4o
                mModel.Model = "gpt-4o";
            }

            // Clamp all threshold values to valid ranges
            mModel.HighConfidenceThreshold = Math.Max(3, Math.Min(mModel.HighConfidenceThreshold, 100));
            // Min and then Max clamp each value into its range. For example, Medium 150 becomes
            // Min(150, 99) = 99, then Max(2, 99) = 99; Medium 0 becomes 0, then 2.
            mModel.MediumConfidenceThreshold = Math.Max(2, Math.Min(mModel.MediumConfidenceThreshold, 99));
            mModel.LowConfidenceThreshold = Math.Max(1, Math.Min(mModel.LowConfidenceThreshold, 98));

            // Ensure thresholds are in proper order: Low < Medium < High
            if (mModel.MediumConfidenceThreshold <= mModel.LowConfidenceThreshold)
            {
                // Medium is raised above Low first, then High above Medium. Because Low is at most
                // 98, raised values stay within 99 and 100. For example, Low 60, Medium 30, High
                // 50 becomes Medium 61, High 62.
                mModel.MediumConfidenceThreshold = mModel.LowConfidenceThreshold + 1;
            }

            if (mModel.HighConfidenceThreshold <= mModel.MediumConfidenceThreshold)
            {
                mModel.HighConfidenceThreshold = mModel.MediumConfidenceThreshold + 1;
            }

            return mModel;
        }

        /// <summary>
        /// The file name comes from the ConfigurationAttribute on AutopilotConfigModel plus
        /// ".json"; GetCustomAttribute returns null when that attribute is absent, and reading
        /// FileName would then throw. The file's full current text is loaded and passed to the
        /// serializer together with the section name.
        /// </summary>
        private void Save()
        {
            // Get the path to the autopilot config file
            string pathToConfig = Path.Combine(mConfigurationService.GetUserPath(), 
                typeof(AutopilotConfigModel).GetCustomAttribute<ConfigurationAttribute>().FileName + ".json");

            // Load the raw content of the file
            string rawContent = mPersistenceService.Load(pathToConfig);

            // Extract the autopilot section from the config file
            string autopilotSection = mSerializerService.DeserializeContent(rawContent, "Autopilot");

            // Determine if we are dealing with json or xml
            SerializationType sType = SerializationType.Instance;
            sType |= SerializationType.Formatted;

            // GetModel here returns the cache that the calling save method has just changed, so
            // those changes are what gets written.
            string configContent = mSerializerService.Serialize(GetModel(), rawContent, "Autopilot", sType);

            mPersistenceService.Save(pathToConfig, configContent);
        }

        private Color CreateColor(string hexColor, string defaultHex)
        {
            // Whitespace-only text counts as unset.
            if (string.IsNullOrWhiteSpace(hexColor))
                return (Color)mHexColorConverter.ConvertFromInvariantString(defaultHex);

            try
            {
                return (Color)mHexColorConverter.ConvertFromInvariantString(hexColor);
            }
            catch (Exception)
            {
                // Any conversion failure of the stored text is caught and replaced by the default.
                // A failure while parsing the default itself is not caught.
                return (Color)mHexColorConverter.ConvertFromInvariantString(defaultHex);
            }
        }

        /// <summary>
        /// Static and internal, so it works without an instance; SaveHighlightColorsConfiguration
        /// uses it to produce the strings it stores and compares.
        /// </summary>
        internal static string FormatHexColor(Color color)
        {
            return (string)mHexColorConverter.ConvertTo(color, typeof(string));
        }

        #endregion
    }
}
