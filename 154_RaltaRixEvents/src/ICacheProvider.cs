using System;

namespace RaltaRix.Events
{
    /// <summary>
    /// Caches batches of serialized events for an event consumer until they have been sent.
    /// </summary>
    public interface ICacheProvider
    {
        /// <summary>
        /// Return the number of events batches cached.
        /// </summary>
        long GetCachedBatchCount();

        /// <summary>
        /// Delete an event batch, named by the batch identifier object returned from ReadOldestBatch.
        /// </summary>
        void DeleteBatch(object batchId);

        /// <summary>
        /// Cache a batch of events as a single object.
        /// </summary>
        void CacheBatch(byte[] eventBatch);

        /// <summary>
        /// Return the identifier of the oldest batch of cached event data, or null (and an empty
        /// eventBatch) when nothing is cached.
        /// </summary>
        Object ReadOldestBatch(out byte[] eventBatch);
    }
}
