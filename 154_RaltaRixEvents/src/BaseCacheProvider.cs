/*
 * Keeps serialized event batches in an abstract store and can wrap each one with Windows DPAPI
 * encryption before a subclass stores it. CacheBatch encrypts when the settings ask for it and
 * then hands the bytes to InternalCacheBatch. ReadOldestBatch gets bytes back through
 * InternalReadOldestBatch and passes them through Decrypt. Decrypt decides for each batch by
 * looking for a fixed byte header, so batches stored without encryption still come back as stored.
 * Initialize must run once before CacheBatch, because CacheBatch reads mSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix.Configuration;
using System.Security.Cryptography;

namespace RaltaRix.Events
{
    public abstract class BaseCacheProvider : ICacheProvider
    {
        // The header is used to identify encrypted data.
        private static readonly byte[] mENCRYPT_HEADER = { 0x01, 0x02, 0x03, 0x04,
                                                                         0x01, 0x02, 0x03, 0x04,
                                                                         0x01, 0x02, 0x03, 0x04 };

        // A GUID used for extra entropy with the DPAPI
        private static readonly byte[] mEXTRA_ENTROPY = new Guid("00000000-0000-0000-0000-000000000000").ToByteArray();

        protected System.IServiceProvider mServiceProvider;
        protected CacheProviderModel mSettings;
        /// <summary>
        /// Set only inside the lock in Initialize, so a second call throws instead of replacing the
        /// settings.
        /// </summary>
        private bool mInitialized = false;

        /// <summary>
        /// Return the number of events batches cached. 
        /// </summary>
        public abstract long GetCachedBatchCount();

        /// <summary>
        /// Delete an event batch.  This method is called with the batch 
        /// identifier object returned from ReadOldestBatch so the identifier 
        /// can be used to specify which batch to delete. 
        /// </summary>
        public abstract void DeleteBatch(object batchId);

        /// <summary>
        /// Subclasses store and fetch bytes exactly as given, because encryption and decryption
        /// happen in the public CacheBatch and ReadOldestBatch wrappers.
        /// </summary>
        protected abstract void InternalCacheBatch(byte[] eventBatch);
        /// <summary>
        /// The returned object is the identifier that callers later pass to DeleteBatch.
        /// </summary>
        protected abstract Object InternalReadOldestBatch(out byte[] eventBatch);

        /// <summary>
        /// Initialize the cache provider with the supplied configuration
        /// settings.  
        /// </summary>
        public virtual void Initialize(System.IServiceProvider serviceProvider, CacheProviderModel settings)
        {
            lock (this)
            {
                // A repeated call throws here, before the arguments are even examined.
                if (mInitialized)
                    throw new System.ApplicationException(string.Format("'{0}' already initialized.", this.GetType().FullName));
                if (serviceProvider == null)
                    throw new ArgumentNullException("serviceProvider");
                if (settings == null)
                    throw new ArgumentNullException("settings");

                mServiceProvider = serviceProvider;
                mSettings = settings;
                mInitialized = true;
            }
        }

        /// <summary>
        /// Efficently cache a batch of events as a single object.  Each object
        /// cached must be identifiable so it can be deleted once processing is 
        /// completed.  This identifier will be supplied by the "batch identifier 
        /// object" returned when reading the oldest batch of cached data.
        /// </summary>
        public void CacheBatch(byte[] eventBatch)
        {
            // Encryption is chosen at write time only, and the header added by Encrypt lets the
            // read side tell the two kinds of batch apart.
            if (mSettings.Encrypt == true)
                eventBatch = Encrypt(eventBatch);

            InternalCacheBatch(eventBatch);
        }

        /// <summary>
        /// Return the oldest batch of cached event data.  If there is no
        /// event data cached then NULL should be returned and eventBatch
        /// should be an empty array.
        /// </summary>
        public Object ReadOldestBatch(out byte[] eventBatch)
        {
            byte[] batch;
            Object obj = InternalReadOldestBatch(out batch);
            // Decrypt runs whatever the Encrypt setting is, because it inspects the header, so
            // both encrypted and plain batches come back readable.
            eventBatch = Decrypt(batch);
            return obj;
        }

        #region Encryption Routines

        protected virtual byte[] Encrypt(byte[] data)
        {
            // CurrentUser scope means only the same Windows user account can later unprotect the
            // blob.
            byte[] encrypted = ProtectedData.Protect(data, mEXTRA_ENTROPY, DataProtectionScope.CurrentUser);
            // The result is the 12 header bytes followed by the DPAPI blob; for example, a
            // 200-byte blob gives a 212-byte result.
            byte[] result = new byte[mENCRYPT_HEADER.Length + encrypted.Length];
            mENCRYPT_HEADER.CopyTo(result, 0);
            encrypted.CopyTo(result, mENCRYPT_HEADER.Length);
            return result;
        }

        protected virtual byte[] Decrypt(byte[] data)
        {
            // Null and empty input come back unchanged, which keeps the empty-array "no batch"
            // result of ReadOldestBatch intact.
            if (data == null || data.Length == 0)
                return data;

            bool encrypted;
            data = StripEncryptHeader(out encrypted, data);

            if (encrypted == false)
                return data;

            return ProtectedData.Unprotect(data, mEXTRA_ENTROPY, DataProtectionScope.CurrentUser);
        }

        private byte[] StripEncryptHeader(out bool encrypted, byte[] data)
        {
            encrypted = false;

            // Data shorter than the header cannot carry it and is treated as plain.
            if (data == null || data.Length < mENCRYPT_HEADER.Length)
                return data;

            for (int i = 0; i < mENCRYPT_HEADER.Length; i++)
            {
                // One mismatched byte marks the data as unencrypted, and it is returned untouched.
                if (mENCRYPT_HEADER[i] != data[i])
                    return data;
            }

            encrypted = true;
            // Copies everything after the header; for a 212-byte input this gives back the
            // 200-byte DPAPI blob.
            byte[] temp = new byte[data.Length - mENCRYPT_HEADER.Length];
            System.Array.Copy(data, mENCRYPT_HEADER.Length, temp, 0, temp.Length);

            return temp;
        }
        #endregion
    }
}
