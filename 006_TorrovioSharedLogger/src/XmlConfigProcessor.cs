/*
 * Reads an XML logger configuration file. Initialize loads and caches the text, and
 * GetConfigContent returns it unchanged. Each other query reparses that text into a fresh
 * XmlDocument, so malformed content throws XmlException from every query rather than just once.
 * Category levels pass through an XML-to-JSON conversion so they can share LogCategoriesModel with
 * the JSON reader, while the Logging switches are read straight from attributes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Torrovio.Shared.Logger.Models;

namespace Torrovio.Shared.Logger
{
    [DebuggerDisplay("{ConfigFileName,nq}")]
    public class XmlConfigProcessor : IFileLoggerConfigProcessor
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private readonly ILoggerLogLevelConverter mLogLevelConverter;
        private readonly IConversionService mConversionService;

        /// <summary>
        /// Raw file text set by Initialize; every query depends on it, so Initialize must run
        /// first.
        /// </summary>
        private string mConfigContent;

        public XmlConfigProcessor(
            IPersistenceService persistenceService,
            ISerializerService serializerService,
            ILoggerLogLevelConverter logLevelConverter,
            IConversionService conversionService)
        {
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
            mLogLevelConverter = logLevelConverter;
            mConversionService = conversionService;
        }

        #region IFileLoggerConfigProcessor Implementation

        public string ConfigFileName { get; private set; }

        public void Initialize(string configFileName)
        {
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }

            ConfigFileName = Path.Combine(configFileName);

            mConfigContent = mPersistenceService.Load(configFileName);
        }

        public string GetConfigContent()
        {
            // Unlike the JSON reader, this extracts no section: the whole file is handed back as
            // loaded.
            return mConfigContent;
        }

        public IReadOnlyDictionary<string, LogLevel> GetLogLevels()
        {
            var logLevels = new Dictionary<string, LogLevel>();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(mConfigContent);

            // Takes the first LogCategories element at any depth; without one, no levels are
            // returned.
            XmlNode logCategories = xmlDoc.SelectSingleNode(@"//LogCategories");

            if (logCategories == null) { return logLevels; }

            // The element is turned into JSON so the shared LogCategoriesModel can be deserialized
            // from it.
            string json = mConversionService.ConvertXmlToJson(logCategories.OuterXml);

            LogCategoriesModel jsonModel = mSerializerService.Deserialize<LogCategoriesModel>(json, FileLoggerConsts.LOG_CATEGORIES_CONFIG);

            if (jsonModel?.Categories == null) { return logLevels; }

            foreach (LogCategoryModel model in jsonModel.Categories)
            {
                // We are interested on actual xml attribute names, not the json object properties.
                if (!string.IsNullOrEmpty(model.NameInXml) && !string.IsNullOrEmpty(model.LogLevelInXml))
                {
                    // A repeated category name makes Add throw ArgumentException. For name="Net"
                    // with logLevel="4", the entry maps Net to Debug.
                    logLevels.Add(model.NameInXml, mLogLevelConverter.GetLogLevelFromTraceLevel(model.LogLevelInXml));
                }
            }

            return logLevels;
        }

        public bool IsLoggingEnabled()
        {
            //
            // Note: Default value should be used when:
            // 1. Xml node 'Logging' is not present.
            // 2. 'Enabled' attribute is not present.
            // 3. 'Enabled' attribute value is invalid.
            //
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(mConfigContent);

            // Only a Logging element directly under a configuration root counts; one nested deeper
            // is ignored and logging stays on.
            XmlNode logging = xmlDoc.SelectSingleNode(@"/configuration/Logging");

            if (logging == null || logging.Attributes == null) { return true; }

            bool result;

            // bool.TryParse accepts only true or false, in any letter case. So Enabled="False"
            // turns logging off, while Enabled="no" or a missing attribute keeps it on.
            if (!bool.TryParse(logging.Attributes[nameof(LoggingModel.Enabled)]?.Value, out result)) { return true; }

            return result;
        }

        public bool? GetAsyncOutputOverride()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(mConfigContent);

            XmlNode logging = xmlDoc.SelectSingleNode(@"/configuration/Logging");

            // Null indicates there is no override.
            if (logging == null) { return null; }

            // AsyncOutput="TRUE" gives true. A missing or unparsable attribute gives null, the
            // same result as having no Logging element.
            if (bool.TryParse(logging.Attributes[nameof(LoggingModel.AsyncOutput)]?.Value, out bool result))
            {
                return result;
            }

            return null;
        }

        #endregion
    }
}
