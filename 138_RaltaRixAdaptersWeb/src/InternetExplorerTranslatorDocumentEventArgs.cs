/*
 * Event data naming the translator document an event concerns and when the event happened; neither
 * value can change after construction.
 */
using System;

namespace RaltaRix.Adapters.Web
{
    public class InternetExplorerTranslatorDocumentEventArgs : EventArgs
    {
        private uint mDocumentId;
        private DateTime mTimeStamp;

        public InternetExplorerTranslatorDocumentEventArgs(uint documentId, DateTime timeStamp)
        {
            this.mDocumentId = documentId;
            this.mTimeStamp = timeStamp;
        }

        /// <summary>
        /// Without a timestamp argument, the event is stamped with local DateTime.Now at
        /// construction.
        /// </summary>
        public InternetExplorerTranslatorDocumentEventArgs(uint documentId)
        {
            this.mDocumentId = documentId;
            this.mTimeStamp = DateTime.Now;
        }

        public uint DocumentId
        {
            get
            {
                return this.mDocumentId;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return this.mTimeStamp;
            }
        }
    }
}
