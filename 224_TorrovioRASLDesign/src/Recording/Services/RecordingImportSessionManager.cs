/*
 * Keeps the single current recording import session. BeginImportSession gets a new session from
 * the DI provider, initializes it with the recording and stores it. EndImportSession only drops
 * that reference.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;

namespace Torrovio.RASL.Design.Recording.Services
{
    [Service(typeof(IRecordingImportSessionManager), ServiceType.GLOBAL)]
    public class RecordingImportSessionManager : IRecordingImportSessionManager
    {
        private readonly IDIProvider mDIProvider;
        private IRecordingImportSession mCurrentImportSession;

        public RecordingImportSessionManager(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Each call replaces any session already held, so GetCurrentSession returns only the most
        /// recent one.
        /// </summary>
        public IRecordingImportSession BeginImportSession(RecordingImportModel recording)
        {
            if (recording == null)
                throw new ArgumentNullException(nameof(recording));
            mCurrentImportSession = mDIProvider.GetInstance<IRecordingImportSession>();
            mCurrentImportSession.Initialize(recording);
            return mCurrentImportSession;
        }

        public void EndImportSession()
        {
            mCurrentImportSession = null;
        }

        public IRecordingImportSession GetCurrentSession() => mCurrentImportSession;
    }
}
