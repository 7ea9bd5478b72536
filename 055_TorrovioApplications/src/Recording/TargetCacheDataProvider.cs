/*
 * Keeps an in-memory table of target records, keyed by the string form of each record's uri.
 * ProcessCacheData fills it from JSON arrays by deserializing each element into _TargetCacheData.
 * TryGetCachedValue finds a record and reads one named field by reflection. One lock object guards
 * the dictionary in every method, including Dispose, which empties it. Initialize only writes a
 * log line, and any number of ProcessCacheData calls may add to the table.
 */
using Newtonsoft.Json.Linq;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Remoting;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Applications.Recording
{
    [Service(typeof(ITargetCacheDataProvider))]
    public class TargetCacheDataProvider : ITargetCacheDataProvider, IStartupInitialization, IDisposable
    {
        const string CLASS_NAME = "TargetCacheDataProvider";

        private readonly ILogger mLogger;
        /// <summary>
        /// Only Dispose removes entries and nothing replaces them, so the first record seen for a
        /// uri wins.
        /// </summary>
        private Dictionary<string, _TargetCacheData> mCachedValues = new Dictionary<string, _TargetCacheData>();
        private object mLock = new object();

        public TargetCacheDataProvider(ILogger logger)
        {
            mLogger = logger;
        }

        public void Initialize()
        {
            mLogger.LogInformation<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, $"{CLASS_NAME}.Initialize: Starting, hash = {GetHashCode()}");
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mCachedValues.Clear();
            }
        }

        public bool ProcessCacheData(string cacheDataJson)
        {
            string methodName = $"{CLASS_NAME}.ProcessCacheData";

            if (string.IsNullOrWhiteSpace(cacheDataJson))
            {
                mLogger.LogError<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, $"{methodName}: Provided invalid JSON data.");
                return false;
            }

            mLogger.LogInformation<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, $"{methodName}: Processing cache data with size {cacheDataJson.Length}");

            lock (mLock)
            {
                try
                {
                    int addedCount = 0;
                    int skippedCount = 0;
                    
                    // JArray.Parse throws when the text is not a JSON array, and the catch below
                    // turns that into a false result.
                    var cachedItemsJson = JArray.Parse(cacheDataJson);
                    if (cachedItemsJson.Type == JTokenType.Array)
                    {
                        foreach (var cachedItemJson in cachedItemsJson)
                        {
                            _TargetCacheData targetCacheData = cachedItemJson.ToObject<_TargetCacheData>();
                            // A uri already present, from an earlier call or earlier in this same
                            // array, counts as skipped. For example, three elements with two
                            // sharing a uri give added 2 and skipped 1.
                            if (!mCachedValues.ContainsKey(targetCacheData.uri.ToString()))
                            {
                                mCachedValues.Add(targetCacheData.uri.ToString(), targetCacheData);
                                mLogger.LogDebug<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, $"{methodName}: Adding cache data for URI {targetCacheData.uri}");
                                addedCount++;
                            }
                            else
                            {
                                skippedCount++;
                            }
                        }
                    }
                    
                    mLogger.LogInformation<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, $"{methodName}: Added {addedCount} cache items, skipped {skippedCount} duplicates");
                    return true;
                }
                catch(Exception exc)
                {
                    // Records added before the failing element stay in the table, since nothing is
                    // rolled back.
                    mLogger.LogError<TargetCacheDataProvider>(RuntimeLoggerConsts.RECORDING, exc, $"{methodName}: {exc.GetType()} while processing cache data JSON");
                }
                return false;
            }
        }

        public bool TryGetCachedValue<T>(string uri, TargetCachePropertyNames propertyName, out T propertyValue, bool allowBlankString)
        {
            // The enum member's name must match a _TargetCacheData field name exactly, because
            // GetField with a plain name is case-sensitive.
            return TryGetCachedValue<T>(uri, propertyName.ToString(), out propertyValue, allowBlankString);
        }

        /// <inheritdoc />
        public bool TryGetCachedValue<T>(string uri, string propertyName, out T propertyValue, bool allowBlankString)
        {
            lock (mLock)
            {
                // The uri must equal the uri.ToString() text that was used as the key when the
                // record was added.
                if (mCachedValues.ContainsKey(uri))
                {
                    var dataClass = typeof(_TargetCacheData);
                    // GetField with only a name finds public fields. An unknown name throws here
                    // rather than returning false.
                    var field = dataClass.GetField(propertyName);
                    if (field == null)
                    {
                        throw new MissingFieldException($"Field '{propertyName}' not found in type '{dataClass}'");
                    }

                    var fieldValue = field.GetValue(mCachedValues[uri]);
                    // A null field value fails this test, so a field deserialized as null throws
                    // InvalidCastException instead of giving a default.
                    if (fieldValue is T)
                    {
                        T typedValue = (T)fieldValue;
                        propertyValue = typedValue;
                    }
                    else
                    {
                        throw new InvalidCastException($"Cannot cast field '{propertyName}' value to type {typeof(T)}.");
                    }

                    if (!allowBlankString)
                    {
                        // Only string values are tested. For example, a title of "  " with
                        // allowBlankString false returns false and leaves propertyValue null.
                        if ((propertyValue as string) != null && string.IsNullOrWhiteSpace(propertyValue as string))
                        {
                            propertyValue = default(T);
                            return false;
                        }
                    }

                    return true;
                }

                propertyValue = default(T);
                return false;
            }
        }
    }

    /// <summary>
    /// Holds one target's data. The fields are public so JSON deserialization can fill them by name
    /// and TryGetCachedValue can read them by reflection, and the string fields start empty rather
    /// than null.
    /// </summary>
    class _TargetCacheData
    {
        /// <summary>
        /// The id of the target.
        /// </summary>
        public int torrovioId;
        /// <summary>
        /// The unique identifier of the target.
        /// </summary>
        public IpcUri uri = IpcUri.Empty;
        /// <summary>
        /// The XRay GUID value.
        /// </summary>
        public string xrayGuid = string.Empty;
        /// <summary>
        /// The tag name of the target.
        /// </summary>
        public string tagName = string.Empty;
        /// <summary>
        /// The title of the target.
        /// </summary>
        public string title = string.Empty;
        /// <summary>
        /// The URL path of the target.
        /// </summary>
        public string urlpath = string.Empty;
        /// <summary>
        /// The host name of the URL target.
        /// </summary>
        public string host = string.Empty;
    }
}
