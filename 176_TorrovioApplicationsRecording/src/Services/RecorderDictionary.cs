/*
 * Loads the recorder configuration once, on the first lookup, and turns each configured target
 * into an initialized recorder stored under the target's type name string. GetRecorders,
 * IsRecordable and IsRecordableAction all call CacheRecorders before reading the map, so callers
 * never need to trigger loading themselves. A lookup tries the exact type first, then walks up its
 * base classes, and returns an empty list rather than null. Dispose disposes every cached recorder
 * and empties the map. Because the cached flag stays set, later lookups then find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Recorders;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Maps target type to a recorder object instance
    /// </summary>
    [Service(typeof(IRecorderDictionary), SupportedContainers = SupportedContainers.Add_In_AND_RaltaRixLibrary)]
    public class RecorderDictionary : IRecorderDictionary, IDisposable
    {
        // Target can have one or more recorders.
        private readonly Dictionary<string, List<ITargetRecorder>> mTypeToRecordersDictionary = new();

        /// <summary>
        /// These services are not used by the lookups. They are handed to each recorder's
        /// Initialize in ProcessRecorderType, so every recorder shares the same instances.
        /// </summary>
        private readonly IConfigurationService mConfigurationService;
        private readonly IStepCreator mStepCreator;
        private readonly ITargetValueFinder mValueFinder;
        private readonly IRecordingController mRecordingController;
        private readonly IEqualityService mEqualityService;
        private readonly ILogger mLogger;

        // Caching will happen only once
        private bool mRecordersCached;
        // To ensure that caching (which can be heavy) occurs only once
        private readonly object mRecordersCacheLock = new object();

        
        /// <summary>
        /// Only stores the dependencies. No configuration is read until the first lookup calls
        /// CacheRecorders.
        /// </summary>
        public RecorderDictionary(IConfigurationService configurationService,
                                    IStepCreator stepCreator,
                                    ITargetValueFinder valueFinder,
                                    IRecordingController recordingController,
                                    IEqualityService equalityService,
                                    ILogger logger)
        {
            mConfigurationService = configurationService;
            mStepCreator = stepCreator;
            mValueFinder = valueFinder;
            mRecordingController = recordingController;
            mEqualityService = equalityService;
            mLogger = logger;
        }

        /// <summary>
        /// Return the list of registered recorders that have established a recorder for the specific
        /// target class.
        /// </summary>
        /// <remarks>The recorders themselves should have usually been constructed sometime before due
        /// to an eventhandlers TargetCreated event.</remarks>
        /// <param name="targetType">The target class type (e.g. System.Windows.Forms.Button or
        /// System.Windows.Controls.Button etc.)</param>
        /// <returns>Any recorders that have been indicated as capable of recording said target's actions
        /// and/or values.</returns>
        public IEnumerable<ITargetRecorder> GetRecorders(Type targetType)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            // Loads the configuration on the first call only. If loading failed, the map stays
            // empty and every type gets an empty result.
            CacheRecorders();

            // Try to match the exact target type
            mTypeToRecordersDictionary.TryGetValue(QualifiedTypeName(targetType), out var recorders);

            // If no matching recorders then try matching nearest ancestor type
            if (recorders == null)
            {
                // Reached only when no key matched. A key that exists with an empty list ends the
                // search at the exact type and returns that empty list, without trying base
                // classes.
                recorders = GetTargetRecordersForAncestorType(targetType);
            }

            // Null from the ancestor search becomes a new empty list, so callers can enumerate the
            // result without a null check.
            return recorders ?? new List<ITargetRecorder>();
        }

        /// <summary>
        ///  Check if the target type is recordable
        /// </summary>
        /// <param name="targetType">Type of target</param>
        /// <returns>True if the targetType is recordable, false if not</returns>
        public bool IsRecordable(Type targetType)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            IEnumerable<ITargetRecorder> recorders = GetRecorders(targetType);
            // True when the exact type, or the first configured class in its base chain, has a
            // non-empty recorder list.
            return recorders.Any();
        }

        /// <summary>
        /// Check if the target type has an action recorder
        /// </summary>
        /// <param name="targetType">Type of target</param>
        /// <returns>True if the action type has a registered action recorder, false otherwise</returns>
        public bool IsRecordableAction(Type targetType)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            IEnumerable<ITargetRecorder> recorders = GetRecorders(targetType);
            // Keeps only action recorders. A type whose only recorder is a value recorder gives
            // false here but true from IsRecordable.
            return recorders.OfType<IActionRecorder>().Any();
        }

        #region Dispose

        /// <summary>
        /// Dispose remaining instances that have not been "garbage collected" when the application 
        /// exits which is generally the case.
        /// </summary>
        public void Dispose()
        {
            // Each recorder instance is created for a single list entry, so this disposes each one
            // exactly once.
            foreach (var list in mTypeToRecordersDictionary.Values)
            {
                list.ForEach(r => r.Dispose());
            }

            // mRecordersCached stays true, so CacheRecorders will not reload after this and later
            // lookups return empty lists.
            mTypeToRecordersDictionary.Clear();
        }

        #endregion Dispose

        #region Protected

        /// <summary>
        /// Cache available recorders distinguengin between action recorders and value recorders.
        /// </summary>
        /// <remarks>
        /// This uses two locks -- one to see if cache has already been done, which is done without lock.
        /// Once the change is made then the second lock is used to do the caching. In case 
        /// multiple threads created the recorders they have to wait for the first thread to
        /// finish caching the recorders.
        /// </remarks>
        protected internal void CacheRecorders()
        {
            // Fast path that skips the lock once the cache has been built.
            if (mRecordersCached)
            {
                return;
            }

            lock (mRecordersCacheLock)
            {
                // In case of multiple threads, one will make the locked section and other waiting threads 
                // will enter after first one completes.
                if (mRecordersCached)
                {
                    return;
                }

                try
                {
                    // Load reports failure through its return value. That case is logged and the
                    // map stays empty.
                    if (!mConfigurationService.Load<RecordersTargetConfig>(out var recordersTargetConfig))
                    {
                        mLogger.LogError<RecorderDictionary>(IntegrationLoggerConsts.RECORDING,
                            $"Failed to load Recorders configuration settings.");
                        return;
                    }

                    // Load all recorders
                    foreach (var targetModel in recordersTargetConfig.Targets)
                    {
                        // A target model may name an action recorder, a value recorder, or both.
                        // Each one is processed separately under the same fullName key.
                        if (targetModel.Action != null)
                        {
                            ProcessRecorderType(targetModel.FullName, targetModel.Action);
                        }

                        if (targetModel.Value != null)
                        {
                            // If an action recorder was already added for this fullName, this
                            // second call finds the key and is dropped with an error log. At most
                            // one recorder per target name ends up in the map.
                            ProcessRecorderType(targetModel.FullName, targetModel.Value);
                        }
                    }
                }
                finally
                {
                    // Set in finally, so the flag is raised even when the configuration fails to
                    // load or an exception escapes. A failed load is therefore never retried.
                    mRecordersCached = true;
                }
            }
        }

        #endregion Protected

        #region Private

        /// <summary>
        /// Resolves the recorder and target types from their names, creates the recorder through
        /// its parameterless constructor, initializes it for the configured member and stores it
        /// under fullName. Any failure while resolving or creating is logged and only this entry is
        /// skipped, so one bad configuration entry does not stop the others.
        /// </summary>
        private void ProcessRecorderType(string fullName, ITargetModelData targetModel)
        {
            // Create target instance from type
            ITargetRecorder targetRecorder;
            Type targetType;

            try
            {
                Type recorderType = Type.GetType(targetModel.RecorderName);
                if (recorderType == null)
                {
                    throw new InvalidOperationException("Unknown recorder type");
                }

                targetType = Type.GetType(fullName);
                if (targetType == null)
                {
                    throw new InvalidOperationException("Unknown target type");
                }

                // An object that does not implement ITargetRecorder also throws here and ends up
                // in the catch below.
                targetRecorder = Activator.CreateInstance(recorderType) as ITargetRecorder
                    ?? throw new InvalidOperationException();
            }
            catch (Exception ex)
            {
                mLogger.LogError<RecorderDictionary>(IntegrationLoggerConsts.RECORDING, ex,
                    $"Error creating recorder for target. Target type: {fullName}");
                return;
            }

            lock (mTypeToRecordersDictionary)
            {
                // An existing key blocks a second registration even if its list is empty. The
                // error is logged only when a recorder is already stored.
                if (mTypeToRecordersDictionary.TryGetValue(fullName, out var recorders))
                {
                    if (recorders.Any())
                    {
                        // Since Recorder host adapter already registers for both actions and value changes, we short-circuit
                        // here in case the method to monitor (which may be common to actions and value changes) fires 
                        // for the value change even though we will have already processed an action event for the same target.
                        // Would be better to de-register but recording is not on at this point it just allows host to decide.
                        // Only check for one is sufficient, recording engine will ignore if there is already such a event for the target.
                        mLogger.LogError<RecorderDictionary>(IntegrationLoggerConsts.RECORDING,
                            $"Cannot add recorder: '{fullName}' already listed." +
                            $"  '{targetModel.RecorderName}' may already be registered for that target type.");
                    }

                    return; // Don't override recorder already there
                }

                // Initialize recorder with actions or values
                var recorderList = new List<ITargetRecorder>();
                // A recorder that is neither an action nor a value recorder is not initialized. An
                // empty list is still stored under fullName, which makes exact-type lookups return
                // empty without consulting base classes.
                if (targetRecorder is IActionRecorder actionRecorder)
                {
                    // Action recorders also receive the resolved target type. Value recorders
                    // instead receive the recording controller and the equality service.
                    actionRecorder.Initialize(targetModel.Member, mStepCreator, mValueFinder,
                        mLogger, targetType);
                    recorderList.Add(targetRecorder);
                }
                else if (targetRecorder is IValueRecorder valueRecorder)
                {
                    valueRecorder.Initialize(targetModel.Member, mStepCreator, mValueFinder,
                        mRecordingController,
                        mEqualityService, mLogger);
                    recorderList.Add(targetRecorder);
                }

                mTypeToRecordersDictionary.Add(fullName, recorderList);

                mLogger.LogDebug<RecorderDictionary>(IntegrationLoggerConsts.RECORDING,
                    $"Added recorders '{targetModel.RecorderName}' for target type: '{fullName}'");
            }
        }

        /// <summary>
        /// Starts at targetType itself, then follows BaseType up to System.Object and returns the
        /// first list found. For example, with only Base configured, a lookup for a class Derived :
        /// Base returns Base's recorders. Null means no class in the chain is configured.
        /// </summary>
        private List<ITargetRecorder> GetTargetRecordersForAncestorType(Type targetType)
        {
            // If targetType is a subclass of another derived base type then allow recorder to process
            Type? baseType = targetType;
            while (baseType != null)
            {
                if (mTypeToRecordersDictionary.TryGetValue(QualifiedTypeName(baseType), out var recorders))
                {
                    return recorders;
                }

                baseType = baseType.BaseType; // Consider super classes if not found
            }

            return null;
        }

        private string QualifiedTypeName(Type type)
        {
            // The key is "<FullName>, <assembly simple name>", with no version or culture. It is
            // compared as a plain string with the FullName written in the configuration, so that
            // value must use exactly this form to be found.
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        #endregion Private
    }
}
