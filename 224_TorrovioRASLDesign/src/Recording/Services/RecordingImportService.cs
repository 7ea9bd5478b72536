using System;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RASL.Design.Recording.UI.Windows;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.RASL.Design.Recording.Services
{
    /// <summary>
    /// Imports a task model: the recording list dialog downloads the one the user picks, and its model begins the
    /// import session whose applications and elements the automations are then made from. A cancelled dialog imports
    /// nothing; a model that cannot be read is shown as an error.
    /// </summary>
    [Service(typeof(IRecordingImportService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class RecordingImportService : IRecordingImportService
    {
        private readonly IDialogService mDialogService;
        private readonly ISerializerService mSerializerService;
        private readonly IRecordingImportSessionManager mRecordingImportSessionManager;
        private readonly IMessageService mMessageService;

        public RecordingImportService(IDialogService dialogService, ISerializerService serializerService,
            IRecordingImportSessionManager recordingImportSessionManager, IMessageService messageService)
        {
            mDialogService = dialogService;
            mSerializerService = serializerService;
            mRecordingImportSessionManager = recordingImportSessionManager;
            mMessageService = messageService;
        }

        /// <inheritdoc />
        public void ImportRecording()
        {
            var result = mDialogService.ShowDialog<RecordingListWindow, SelectRecordingResult>(null);
            if (result == null || !result.Success)
            {
                return;
            }

            RecordingImportModel recording;
            try
            {
                recording = mSerializerService.Deserialize<RecordingImportModel>(result.RecordingModelData);
            }
            catch (Exception ex)
            {
                mMessageService.ShowError(StudioLoggerConsts.RECORDING, ex, "Failed to read the task model.");
                return;
            }

            if (recording == null)
            {
                mMessageService.ShowError("The task model is empty.");
                return;
            }

            mRecordingImportSessionManager.BeginImportSession(recording);
        }
    }
}
