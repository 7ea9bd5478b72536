/*
 * Compares the project's Express Translator and extension code files with the translator store
 * and, after the user answers a dialog, overwrites the project copies with newer store versions.
 * For each code file that has a metadata file and at least one supported type, the store supplies
 * the next version above the project's. Unless the update is forced, the update status service
 * decides whether that id and version should still be offered. Selected entries have their code,
 * metadata and design metadata files copied from the store directory. Every offered entry is
 * recorded as processed before the settings are saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using RaltaRix;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using Torrovio.Shared;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    [Service(typeof(IExpressTranslatorUpdateService))]
    public class ExpressTranslatorUpdateStatusService: IExpressTranslatorUpdateService
    {
        /// @@IExpressTranslatorProjectHelper@@ instance
        private readonly IExpressTranslatorProjectHelper mProjectHelper;

        /// @@IExpressTranslatorUpdateStatusService@@ instance
        private readonly IExpressTranslatorUpdateStatusService mUpdateStatusService;
        
        /// @@IPersistenceService@@ instance
        private readonly Torrovio.Shared.IPersistenceService mPersistenceService;

        /// @@IExpressTranslatorStore@@ instance
        private readonly IExpressTranslatorStore mExpressTranslatorStore;

        /// @@IDIProvider@@ instance
        private readonly IDIProvider mDiProvider;

        /// <summary>
        /// Creates an instance of the @@ExpressTranslatorUpdateStatusService@@ class.
        /// </summary>
        /// <param name="projectHelper"></param>
        /// <param name="updateStatusService"></param>
        /// <param name="persistenceService"></param>
        /// <param name="expressTranslatorStore"></param>
        /// <param name="diProvider"></param>
        public ExpressTranslatorUpdateStatusService(IExpressTranslatorProjectHelper projectHelper,
                                                    IExpressTranslatorUpdateStatusService updateStatusService,
                                                    Torrovio.Shared.IPersistenceService persistenceService,
                                                    IExpressTranslatorStore expressTranslatorStore,
                                                    IDIProvider diProvider)
        {
            mProjectHelper = projectHelper;
            mUpdateStatusService = updateStatusService;
            mPersistenceService = persistenceService;
            mExpressTranslatorStore = expressTranslatorStore;
            mDiProvider = diProvider;
        }

        /// <summary>
        /// This method will update the specified RaltaRix Express Translator
        /// project with updated translators found in the translator store.
        /// </summary>
        /// <param name="forceUpdate"></param>
        /// <returns></returns>
        public bool UpdateProject(bool forceUpdate)
        {
            var entriesToUpdate = new List<ExpressTranslatorUpdateEntry>();

            /// Build a list of updated Express Translators
            var allTranslatorCodeFiles = new List<string>();

            // First get all ET project files
            allTranslatorCodeFiles.AddRange(mProjectHelper.GetExpressTranslatorFiles());

            // Next get all extension project files
            allTranslatorCodeFiles.AddRange(mProjectHelper.GetExtensionFiles());

            foreach (var codeFile in allTranslatorCodeFiles)
            {
                // Code files without a metadata file are skipped, because the current id and
                // version come only from that file.
                var metaFile = mProjectHelper.GetMetaDataFile(codeFile);
                if (metaFile == null)
                {
                    continue;
                }

                var metaDatum = mPersistenceService.Load<ExpressTranslatorMetadata>(metaFile);

                // Metadata with no supported types is skipped and never offered.
                if(metaDatum.SupportedTypes.Count == 0)
                {
                    continue;
                }

                // The store returns the lowest version above the project's, or null when no newer
                // version exists.
                var latestEntry = mExpressTranslatorStore.GetMatchingNewEntry(metaDatum.Id, new Version(metaDatum.Version));
                if (latestEntry == null)
                {
                    continue;
                }

                // forceUpdate bypasses the status check, so versions that were already handled are
                // offered again.
                if (forceUpdate || mUpdateStatusService.ShouldProcess(metaDatum.Id, latestEntry.Version.ToString()))
                {
                    // For an extension, the target type is the store entry's native type name;
                    // otherwise it is the control target type from the project's metadata.
                    entriesToUpdate.Add(new ExpressTranslatorUpdateEntry()
                        {
                            Id = metaDatum.Id,
                            CodeFile = codeFile,
                            TargetTypeName = latestEntry.IsExtension ? latestEntry.NativeTypeName : metaDatum.ControlTargetTypeName,
                            CurrentVersion = metaDatum.Version,
                            NewVersion = latestEntry.Version.ToString(),
                            Entry = latestEntry
                        });
                }
            }

            if (entriesToUpdate.Count == 0)
            {
                // Nothing needs offering, so the method returns false before the dialog and
                // without saving settings.
                return false;
            }

            /// Ask the user if they wish to do the update
            if (!ExpressTranslatorUpdateDialog.ChooseUpdates(mDiProvider, entriesToUpdate))
            {
                /// Deselect all entries if user chooses not to update
                entriesToUpdate.ForEach(e => e.Selected = false);
            }

            // Counts the entries whose three files were all copied; it decides the return value.
            int ettModified = 0;

            /// Starting copying the files
            foreach (var entry in entriesToUpdate)
            {
                // Every offered entry is marked processed with its new version before the
                // selection check, so declined updates are recorded too.
                mUpdateStatusService.MarkAsProcessed(entry.Id, entry.NewVersion);
                if (!entry.Selected)
                {
                    continue;
                }

                var codeFileName = Path.GetFileName(entry.CodeFile);
                var codeFileDest = Path.GetDirectoryName(entry.Entry.FileLocation);
                // The store copy is found by joining the store entry's directory with the project
                // file's name. Example: project file 'Proj/Grid.cs' and store location
                // 'Store/Grid/X.cs' give 'Store/Grid/Grid.cs'.
                var storeFile = Path.Combine(codeFileDest, codeFileName);

                // The code file is overwritten only when both copies exist; otherwise the entry is
                // logged and skipped without being counted.
                if (File.Exists(entry.CodeFile) && File.Exists(storeFile))
                {
                    var storeFileContent = File.ReadAllText(storeFile);
                    File.WriteAllText(entry.CodeFile, storeFileContent);
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, "Express Translator project code file is missing: " + entry.CodeFile);
                    continue;
                }
                
                var metaLocalFile = entry.CodeFile + ExpressTranslatorConsts.CODE_METADATA_EXTENSION;
                var metaStoreFile = storeFile + ExpressTranslatorConsts.CODE_METADATA_EXTENSION;
                // The metadata and design metadata copies follow the same rule; a missing pair
                // stops that entry, and it is not counted.
                if (File.Exists(metaLocalFile) && File.Exists(metaStoreFile))
                {
                    var storeFileContent = File.ReadAllText(metaStoreFile);
                    File.WriteAllText(metaLocalFile, storeFileContent);
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.EXPRESS_TRANSLATORS, "Express Translator project metadata file is missing: " + metaLocalFile);
                    continue;
                }
                var designMetaLocalFile = entry.CodeFile + ExpressTranslatorConsts.CODE_DESIGN_METADATA_EXTENSION;
                var designMetaStoreFile = storeFile + ExpressTranslatorConsts.CODE_DESIGN_METADATA_EXTENSION;
                if (File.Exists(designMetaLocalFile) && File.Exists(designMetaStoreFile))
                {
                    var storeFileContent = File.ReadAllText(designMetaStoreFile);
                    File.WriteAllText(designMetaLocalFile, storeFileContent);
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.EXPRESS_TRANSLATORS, "Express Translator project metadata file is missing: " + designMetaLocalFile);
                    continue;
                }

                ++ettModified;
            }

            /// Save any setting changes
            mUpdateStatusService.SaveSettings();

            // True only when at least one entry had all three of its files copied.
            return ettModified > 0;
        }
    }
}
