/*
 * Reads a JSON logger configuration file. Initialize loads the whole text once and stores it, and
 * every later query works on that cached string, so Initialize must be called first.
 * GetConfigContent turns the content into XML and extracts the log4net section, wrapped in a
 * configuration element. The other queries deserialize the LogCategories and Logging sections
 * through the serializer service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Torrovio.Shared.Logger.Models;

namespace Torrovio.Shared.Logger
{
    [DebuggerDisplay("{ConfigFileName,nq}")]
    public class JsonConfigProcessor : IFileLoggerConfigProcessor
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private readonly ILoggerLogLevelConverter mLogLevelConverter;
        private readonly IConversionService mConversionService;

        /// <summary>
        /// Raw file text set by Initialize; every query reads this cached copy.
        /// </summary>
        private string mConfigContent;

        public JsonConfigProcessor(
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
            XmlDocument document;

            try
            {
                //
                // The assumption is that the Json section has been named "log4net".
                //
                string xml = mConversionService.ConvertJsonToXml(mConfigContent, "log4net", Encoding.UTF8);

                document = new XmlDocument();
                document.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                throw new ConfigurationFileException("Logging configuration is missing from '" + ConfigFileName + "'. " + ex.Message, ConfigFileName, ex);
            }
            catch (JsonReaderException ex)
            {
                throw new ConfigurationFileException("Error reading the content of '" + ConfigFileName + "'. " + ex.Message, ConfigFileName, ex);
            }
            catch (JsonSerializationException ex)
            {
                throw new ConfigurationFileException("Error processing the content of '" + ConfigFileName + "'. " + ex.Message, ConfigFileName, ex);
            }
            catch (Exception ex)
            {
                // The general catch has to stay last. Every failure inside the try, whatever its
                // type, reaches the caller as a ConfigurationFileException that names the file and
                // carries the original as its inner exception.
                throw new ConfigurationFileException("Unexpected error occurred while processing the content of '" + ConfigFileName + "'. " + ex.Message, ConfigFileName, ex);
            }

            // The // search finds the first log4net element at any depth, so the section need not
            // be the document root.
            var modifiedLog4NetNode = document.SelectSingleNode("//log4net");

            if (modifiedLog4NetNode == null)
            {
                // This is thrown outside the try, so a converted document without a log4net
                // element surfaces as an ArgumentException rather than a
                // ConfigurationFileException.
                throw new ArgumentException("Invalid Xml file content: " + ConfigFileName);
            }

            // Callers always get the log4net section alone inside a new configuration root;
            // everything else from the JSON is dropped.
            return "<configuration>" + modifiedLog4NetNode.OuterXml + "</configuration>";
        }

        public IReadOnlyDictionary<string, LogLevel> GetLogLevels()
        {
            var logLevels = new Dictionary<string, LogLevel>();

            // Deserializes the LogCategories section. A missing section or a missing Category
            // array yields an empty dictionary.
            LogCategoriesModel jsonModel = mSerializerService.Deserialize<LogCategoriesModel>(mConfigContent, FileLoggerConsts.LOG_CATEGORIES_CONFIG);

            if (jsonModel?.Categories == null) { return logLevels; }

            foreach (LogCategoryModel model in jsonModel.Categories)
            {
                // Entries that lack a name or a level are skipped, and a repeated name makes Add
                // throw ArgumentException. For example, the name "Net" with logLevel "2" adds Net
                // mapped to Warn.
                if (!string.IsNullOrEmpty(model.Name) && !string.IsNullOrEmpty(model.LogLevel))
                {
                    logLevels.Add(model.Name, mLogLevelConverter.GetLogLevelFromTraceLevel(model.LogLevel));
                }
            }

            return logLevels;
        }

        public bool IsLoggingEnabled()
        {
            //
            // Note: Default value should be used when:
            // 1. Json node 'Logging' is not present.
            // 2. 'Enabled' attribute is not present.
            // 3. 'Enabled' attribute value is invalid.
            //
            LoggingModel loggingModel = mSerializerService.Deserialize<LoggingModel>(mConfigContent, FileLoggerConsts.LOGGING_CONFIG);

            // A missing Logging section leaves logging on. When the section is present, its
            // Enabled value is returned, which the model initializes to true.
            if (loggingModel == null) { return true; }

            return loggingModel.Enabled;
        }

        public bool? GetAsyncOutputOverride()
        {
            LoggingModel loggingModel = mSerializerService.Deserialize<LoggingModel>(mConfigContent, FileLoggerConsts.LOGGING_CONFIG);

            // Null indicates there is no override.
            if (loggingModel == null) { return null; }

            // A Logging section without AsyncOutput also yields null, since that model property
            // starts as null.
            return loggingModel.AsyncOutput;
        }

        #endregion
    }
}
