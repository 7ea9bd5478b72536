/*
 * Pairs the time of a document's last load with its load status; the one-argument constructor sets
 * the status to NOT_LOADED.
 */
using System;

namespace RaltaRix.Adapters.Web
{
    public class DocumentLastLoad
    {
        public DocumentLastLoad(DateTime lastLoad)
            : this(lastLoad, LastLoadStatus.NOT_LOADED)
        {
        }

        public DocumentLastLoad(DateTime lastLoadTime, LastLoadStatus status)
        {
            this.Time = lastLoadTime;
            this.Status = status;
        }
        public DateTime Time { get; set; }

        public LastLoadStatus Status { get; set; }
    }
}
