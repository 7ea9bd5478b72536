/*
 * Builds the capability library and caches it. The JSON comes from a local file under the
 * application path when the UseLocalPrompts feature switch is on and that file exists, and from an
 * embedded resource otherwise. After deserializing, the loader removes capabilities whose
 * IsEnabled is false. It then adds to each remaining profile's Inputs the names of the public
 * instance properties marked with CapabilityInputAttribute on the matching capability type.
 * GetCapabilityLibrary does the building under mLock and stores the result in mLibrary.
 */
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System.IO;
using System.Reflection;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Singleton registration means every consumer in the container shares one cached library.
    /// </summary>
    [Service(typeof(ICapabilityLibraryLoader), ServiceType.Singleton, SupportedContainers.Container | SupportedContainers.Studio)]
    public class CapabilityLibraryLoader : ICapabilityLibraryLoader
    {
        private readonly ISerializerService mSerializerService;
        private readonly ICapabilityProvider mCapabilityProvider;
        private readonly IFileService mFileService;
        private readonly IFeatureSwitchService mFeatureSwitchService;
        private readonly IApplicationInformation mApplicationInformation;

        /// <summary>
        /// This stays null until a build succeeds, and after that it is returned without taking the
        /// lock.
        /// </summary>
        private CapabilityLibrary? mLibrary;
        private readonly object mLock;

        private const string FILE_NAME = "CapabilityLibrary.json";
        private const string RESOURCE_NAME = "Torrovio.Autopilot.Design.Capabilities.CapabilityLibrary.json";
        private const string CAPABILITY_SUFFIX = "Capability";

        public CapabilityLibraryLoader(
            ISerializerService serializerService,
            ICapabilityProvider capabilityProvider,
            IFileService fileService,
            IFeatureSwitchService featureSwitchService,
            IApplicationInformation applicationInformation)
        {
            mSerializerService = serializerService;
            mCapabilityProvider = capabilityProvider;
            mFileService = fileService;
            mFeatureSwitchService = featureSwitchService;
            mApplicationInformation = applicationInformation;

            mLock = new();
        }

        /// <summary>
        /// A missing resource or a null deserialization throws, and nothing is cached in that case,
        /// so the next call tries again.
        /// </summary>
        public CapabilityLibrary GetCapabilityLibrary()
        {
            if (mLibrary != null)
            {
                return mLibrary;
            }

            lock (mLock)
            {
                string capabilityLibraryJson = GetCapabilityLibraryJson();
                CapabilityLibrary library = mSerializerService.Deserialize<CapabilityLibrary>(capabilityLibraryJson) ?? throw new ApplicationException();

                // Enabled is judged per profile, and every key whose profile has IsEnabled false
                // is removed before inputs are added.
                IEnumerable<string> disabledCapabilities = library.Capabilities
                    .Where(kv => !kv.Value.IsEnabled)
                    .Select(kv => kv.Key);
                disabledCapabilities.ForEach(p => library.Capabilities.Remove(p), false);

                AddInputs(library);
                mLibrary = library;
                return mLibrary;
            }
        }

        private string GetCapabilityLibraryJson()
        {
            if (mFeatureSwitchService.IsEnabled("UseLocalPrompts"))
            {
                // The path has the form ApplicationPath/AI/CapabilityLibrary.json. If the file is
                // missing, the code falls through to the embedded resource.
                string localFilePath = Path.Combine(mApplicationInformation.ApplicationPath, "AI", FILE_NAME);
                if (mFileService.FileExists(localFilePath))
                {
                    return mFileService.ReadAllText(localFilePath);
                }
            }

            Stream? stream = GetType().Assembly.GetManifestResourceStream(RESOURCE_NAME);
            if (stream == null)
            {
                throw new ApplicationException($"Capability resource not found: {RESOURCE_NAME}");
            }
            // Both the resource stream and its reader are disposed after the whole text has been
            // read.
            using (stream)
            {
                using (StreamReader reader = new(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private void AddInputs(CapabilityLibrary library)
        {
            foreach (Type capabilityType in mCapabilityProvider.GetCapabilityTypes())
            {
                // The key is the type name without a trailing "Capability", so ClickCapability
                // becomes Click and Click stays Click. Types with no matching profile, including
                // removed disabled ones, are skipped.
                string key = capabilityType.Name.EndsWith(CAPABILITY_SUFFIX) ? capabilityType.Name.Substring(0, capabilityType.Name.Length - CAPABILITY_SUFFIX.Length) : capabilityType.Name;
                if (library.Capabilities.TryGetValue(key, out CapabilityProfile? profile))
                {
                    IEnumerable<string> inputProperties = capabilityType
                        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetCustomAttribute<CapabilityInputAttribute>() != null)
                        .Select(p => p.Name);
                    // The names are appended, so any inputs already listed in the JSON are kept.
                    profile.Inputs.AddRange(inputProperties);
                }
            }
        }
    }
}
