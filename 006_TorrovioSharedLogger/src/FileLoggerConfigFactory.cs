/*
 * Picks and prepares the reader for a logger configuration file. CreateConfigProcessor chooses a
 * JSON or XML processor by file extension and hands it the four shared services kept from
 * construction. It then initializes the processor with the file name before returning it, so
 * callers always receive a processor that has already loaded its content.
 */
using System;
using System.IO;

namespace Torrovio.Shared.Logger
{
    public class FileLoggerConfigFactory : IFileLoggerConfigFactory
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private readonly IConversionService mConversionService;
        private readonly ILoggerLogLevelConverter mLogLevelConverter;

        private const string JSON_EXTENSION = ".json";

        public FileLoggerConfigFactory(IPersistenceService persistenceService, ISerializerService serializerService, IConversionService conversionService, ILoggerLogLevelConverter logLevelConverter)
        {
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
            mConversionService = conversionService;
            mLogLevelConverter = logLevelConverter;
        }

        #region IFileLoggerConfigFactory Implementation

        public IFileLoggerConfigProcessor CreateConfigProcessor(string configFileName)
        {
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }

            IFileLoggerConfigProcessor configProcessor;

            // Only a .json extension, in any letter case, selects the JSON reader. Every other
            // extension, or none at all, falls to the XML reader, so "log.JSON" is read as JSON
            // and "log.config" as XML.
            if (Path.GetExtension(configFileName).Equals(JSON_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                configProcessor = new JsonConfigProcessor(mPersistenceService, mSerializerService, mLogLevelConverter, mConversionService);
            }
            else
            {
                configProcessor = new XmlConfigProcessor(mPersistenceService, mSerializerService, mLogLevelConverter, mConversionService);
            }

            configProcessor.Initialize(configFileName);

            return configProcessor;
        }

        #endregion
    }
}
