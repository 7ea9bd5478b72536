/*
 * Reads typed properties from a settings file. Initialize loads the file text once and parses it
 * into a name-to-value dictionary, and GetProperty converts one entry to the requested type on
 * demand.
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(IProjectSettingsUpgradeService), ServiceType.Transient)]
    public class ProjectSettingsUpgradeService : IProjectSettingsUpgradeService
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;

        private string mPath;
        private Dictionary<string, object> mData;

        public ProjectSettingsUpgradeService(IPersistenceService persistenceService, ISerializerService serializerService)
        {
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
        }

        public void Initialize(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            mPath = path;

            string content = mPersistenceService.Load(mPath);
            // Empty or missing content yields an empty dictionary, so every lookup then returns
            // default(T).
            mData = !string.IsNullOrEmpty(content) ? mSerializerService.Deserialize<Dictionary<string, object>>(content) : new Dictionary<string, object>();
        }

        public T GetProperty<T>(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            // mData stays null until Initialize has run, which is what marks the service as not
            // ready.
            if (mData == null)
                throw new ApplicationException("Service hasn't been initialized yet");

            if (!mData.ContainsKey(propertyName))
                return default(T);

            object value = mData[propertyName];
            if (value == null)
                return default(T);

            // Text is converted directly, e.g. "42" requested as int gives 42. Any other value is
            // turned back into text with ToString and parsed again by the serializer.
            if (value.GetType() == typeof(string))
                return (T)Convert.ChangeType(value, typeof(T));

            return mSerializerService.Deserialize<T>(value.ToString());
        }
    }
}
