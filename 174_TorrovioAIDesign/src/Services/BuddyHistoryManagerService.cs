/*
 * Keeps one shared, newest-first list of responses in memory, capped at a configured maximum
 * number of records. The list is built lazily on first use from the persisted history, keeping
 * only responses within the configured retention days and up to the record cap. SaveResponse
 * stamps each new response, puts it at the front, drops the last entry when the list is full, and
 * then persists the responses marked as saveable. Every public member calls VerifyInitialized
 * before it touches the list.
 */
namespace Torrovio.AI.Design.Services
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Torrovio.AI.Design.Models;
    using Torrovio.Controls.Services;
    using Torrovio.RaltaRix;

    [Service(typeof(IBuddyHistoryManagerService), ServiceType.Singleton, SupportedContainers.All)]
    public class BuddyHistoryManagerService : IBuddyHistoryManagerService
    {
        private readonly IDateTimeService mDateTimeService;
        private readonly IBuddyHistoryLoaderService mBuddyHistoryLoaderService;
        private readonly IBuddyConfigService mBuddyConfigService;
        private readonly IBuddyConnectionService mBuddyConnectionService;

        /// <summary>
        /// Null means the history has not been initialized yet, and VerifyInitialized uses it as
        /// the trigger to load.
        /// </summary>
        private BuddyHistoryModel mBuddyHistoryModel = null;
        private BuddyConfigSectionModel mConfigModel;
        /// <summary>
        /// This is read once in Initialize, so later configuration changes do not affect the cap.
        /// </summary>
        private int mMaxRecords;

        public BuddyHistoryManagerService(
            IDateTimeService dateTimeService,
            IBuddyHistoryLoaderService buddyHistoryLoaderService,
            IBuddyConfigService buddyConfigService,
            IBuddyConnectionService buddyConnectionService)
        {
            this.mDateTimeService = dateTimeService;
            this.mBuddyHistoryLoaderService = buddyHistoryLoaderService;
            this.mBuddyConfigService = buddyConfigService;
            this.mBuddyConnectionService = buddyConnectionService;
        }
        public BuddyHistoryModel Model
        {
            get
            {
                VerifyInitialized();
                return this.mBuddyHistoryModel;
            }
        }

        public void SaveResponse(BuddyResponseDataModel responseData)
        {
            if(responseData == null)
            {
                throw new ArgumentNullException("responseData");
            }
            VerifyInitialized();

            // Only one entry is removed, the last and oldest. For example, with a cap of 50 and 50
            // stored, entry 49 is dropped and the new one is inserted, so the count stays 50.
            if (this.mBuddyHistoryModel.Responses.Count >= this.mMaxRecords)
            {
                this.mBuddyHistoryModel.Responses.RemoveAt(this.mBuddyHistoryModel.Responses.Count - 1);
            }

            // The timestamp always comes from the date service here, replacing any value the
            // caller set.
            responseData.Timestamp = this.mDateTimeService.Now();
            this.mBuddyHistoryModel.Responses.Insert(0, responseData);

            //Dont save the response if it is coming from demo source file
            if (this.mBuddyConnectionService.ConnectionMode == BuddyConnectionMode.Demonstration &&
                this.mBuddyConfigService.GetConfigModel().DemoModeConfigModel.UseHistoryAsSource)
            {
                // The new response stays in the in-memory list, but the persisted history is left
                // unchanged.
                return;
            }

            //User can disable the saving of history at user level
            var datamodel = new BuddyHistoryModel
            {
                Responses = new ObservableCollection<BuddyResponseDataModel>(
                    this.mBuddyHistoryModel.Responses.Where(response => response.CanSaveResponse))
            };
            // The whole filtered list is rewritten on each call. Responses with CanSaveResponse
            // false remain in memory but are not persisted.
            this.mBuddyHistoryLoaderService.SaveHistory(datamodel);
        }

        protected internal void Initialize()
        {
            // The configuration is read once, and its limits hold for the lifetime of this
            // instance.
            this.mConfigModel = this.mBuddyConfigService.GetConfigModel();
            this.mMaxRecords = this.mConfigModel.MaxHistoryRecords;

            var historyModel = this.mBuddyHistoryLoaderService.GetHistoryModel();
            if (historyModel is null)
            {
                // On a load failure the model stays an empty, non-null collection, so loading is
                // not retried later.
                return;
            }

            var currentDate = this.mDateTimeService.Now();
            TimeSpan maxHistoryDays = TimeSpan.FromDays(this.mConfigModel.MaxDaysToRetainHistory);
            int recordCount = 0;
            foreach (var response in historyModel.Responses)
            {
                // The difference is measured against the date part of the stored timestamp, and
                // any response whose difference exceeds the retention span is skipped.
                TimeSpan difference = this.mDateTimeService.Subtract(currentDate, response.Timestamp.Date);
                if(difference > maxHistoryDays)
                {
                    continue;
                }
                // The loop keeps going after the cap is reached but adds nothing more. The records
                // kept are the first mMaxRecords in stored order, which is newest-first because
                // SaveResponse inserts at the front and saves in that order.
                if (recordCount >= this.mMaxRecords) //Donot load anymore records
                {
                    continue;
                }

                this.mBuddyHistoryModel.Responses.Add(response);
                recordCount++;
            }
        }

        private void VerifyInitialized()
        {
            if (this.mBuddyHistoryModel is null)
            {
                // The model is assigned before Initialize runs, because Initialize adds to its
                // Responses collection and may return early, leaving it empty.
                this.mBuddyHistoryModel = new BuddyHistoryModel();
                Initialize();
            }
        }
    }
}
