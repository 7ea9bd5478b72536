/*
 * Loads and saves the stored response history through the configuration service, and reads a
 * separate history from a JSON file for demo mode. The configuration store is the one place the
 * history lives. GetHistoryModel reads it and SaveHistory writes it. GetDemoModeSourceModel reads
 * the file through the file service and deserializes it instead. Failures come back as a null
 * model, and the demo path also gives a user-facing message through its out parameter and logs the
 * path.
 */
namespace Torrovio.AI.Design.Services
{
    using System;

    using Torrovio.AI.Design.Models;
    using Torrovio.Design;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;

    [Service(typeof(IBuddyHistoryLoaderService), ServiceType.Shared, SupportedContainers.All)]
    public class BuddyHistoryLoaderService : IBuddyHistoryLoaderService
    {
        /// <summary>
        /// These messages are handed to callers through the out error parameter and are also logged
        /// with the source path appended.
        /// </summary>
        private const string NOSOURCE_MESSAGE = "Cannot find the source file at the location that you configured.";
        private const string NOACCESSFORSOURCE_MESSAGE = "Cannot access the source file at that location.";
        private const string SOURCEINVALID_MESSAGE = "Cannot load the source file because the content is invalid.";

        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private readonly ISerializerService mSerializerService;
        private readonly IFileService mFileService;

        public BuddyHistoryLoaderService(IConfigurationService configurationService, ILogger logger, ISerializerService serializerService,
            IFileService fileService)
        {
            this.mConfigurationService = configurationService;
            this.mLogger = logger;
            this.mSerializerService = serializerService;
            this.mFileService = fileService;
        }

        public BuddyHistoryModel GetHistoryModel()
        {
            // A failed load and a model whose Responses is null are both treated as no history. A
            // model with an empty collection is accepted.
            if (!this.mConfigurationService.Load(out BuddyHistoryModel buddyHistoryModel) || 
                buddyHistoryModel.Responses is null)
            {
                this.mLogger.LogError< BuddyHistoryLoaderService>(StudioLoggerConsts.AI,
                "Error loading documentation help history configuration file.");
                return null;
            }
            return buddyHistoryModel;
        }

        public BuddyHistoryModel GetDemoModeSourceModel(string sourceFile, out string error)
        {
            if (string.IsNullOrWhiteSpace(sourceFile))
            {
                // A blank or whitespace-only path throws instead of setting error, so callers must
                // check the path before calling, as BuddyQuestionsLoader does.
                throw new ArgumentNullException("sourceFile");
            }
            // A missing file is reported before any read is attempted, and error is assigned on
            // this path just as on every other return.
            if (!this.mFileService.FileExists(sourceFile))
            {
                error = NOSOURCE_MESSAGE;
                this.mLogger.LogError< BuddyHistoryLoaderService>(StudioLoggerConsts.AI,
                    NOSOURCE_MESSAGE + " " + sourceFile);
                return null;
            }

            try
            {
                var json = this.mFileService.ReadAllText(sourceFile);
                var buddyHistoryModel = this.mSerializerService.Deserialize<BuddyHistoryModel>(json);
                // Content that deserializes but has no Responses collection is rejected. If
                // deserialization yields null, this access throws and ends in the general catch
                // below.
                if (buddyHistoryModel.Responses is null)
                {
                    error = SOURCEINVALID_MESSAGE;
                    return null;
                }
                error = null;
                return buddyHistoryModel;
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial during the read gets its own message. The general catch after it
                // handles every other exception.
                error = NOACCESSFORSOURCE_MESSAGE;
                this.mLogger.LogError< BuddyHistoryLoaderService>(StudioLoggerConsts.AI,
                    NOACCESSFORSOURCE_MESSAGE + " " + sourceFile);
                return null;
            }
            catch
            {
                // Any other failure, such as an I/O error or malformed JSON, is reported as
                // invalid content.
                error = SOURCEINVALID_MESSAGE;
                this.mLogger.LogError< BuddyHistoryLoaderService>(StudioLoggerConsts.AI,
                     SOURCEINVALID_MESSAGE + " " + sourceFile);
                return null;
            }
        }   

        public void SaveHistory(BuddyHistoryModel historyModel)
        {
            if(historyModel == null)
            {
                throw new ArgumentNullException("historyModel");
            }

            // Writes to the same configuration store that GetHistoryModel reads from.
            this.mConfigurationService.Save(historyModel);
        }
    }
}
