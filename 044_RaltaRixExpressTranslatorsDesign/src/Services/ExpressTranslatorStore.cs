/*
 * Keeps an in-memory index of Express Translator entries found in the directories supplied by the
 * directory provider. The index is keyed both by native type name and by translator id. Initialize
 * loads every directory once. Each .cs file's entries come from a metadata file stored next to it
 * or, when there is none, from parsing the C# source for its two attributes. A FileSystemWatcher
 * per directory flags changed directories, and the first query made at least
 * STORE_UPDATE_DELAY_SECS after the last change clears and reloads only those directories. The
 * dictionaries and the modified-directory list are guarded by mLock, which the query, reload and
 * watcher paths take, sometimes re-entrantly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// This service is used to manage an in-memory Express Translator store.
    /// </summary>
    [Service(typeof(IExpressTranslatorStore), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorStore : 
        IExpressTranslatorStore,
        IStartupInitialization,
        IDisposable
    {
        /// <summary>
        /// Supplies the directories scanned by the full load; later reloads reuse only the
        /// directories that the watchers have flagged.
        /// </summary>
        private readonly IExpressTranslatorDirectoryProvider mDirectoryProvider = null;

        /// <summary>
        /// Quiet period after the latest file event before a query rebuilds the changed
        /// directories, so a burst of writes causes one reload. Example: events at t=0 and t=10
        /// move the earliest reload to t=40.
        /// </summary>
        private const int STORE_UPDATE_DELAY_SECS = 30;

        /// Object used to sync locks
        private readonly object mLock = new object();

        /// List of directories that whose contents have been modified
        private readonly List<string> mModifiedDirectories = new List<string>();

        /// Currently watched directories
        private readonly Dictionary<string, FileSystemWatcher> mFileWatchers
                = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

        /// Store of Express Translators where the key is the native type code
        private readonly Dictionary<string, List<ExpressTranslatorEntry>> mEntriesFromType
                = new Dictionary<string, List<ExpressTranslatorEntry>>(StringComparer.OrdinalIgnoreCase);

        /// Store of Express Translators where the key is the Express Translator id
        private readonly Dictionary<string, List<ExpressTranslatorEntry>> mEntriesFromId
                = new Dictionary<string, List<ExpressTranslatorEntry>>(StringComparer.OrdinalIgnoreCase);

        /// Time of the last change to an express translator file
        private DateTime mLastChangeTime = DateTime.Now;

        /// <summary>
        /// Creates an instance of the @@ExpressTranslatorStore@@ class.
        /// </summary>
        public ExpressTranslatorStore(IExpressTranslatorDirectoryProvider directoryProvider)
        {
            mDirectoryProvider = directoryProvider;
        }

        /// <summary>
        /// Stops and releases every watcher and empties the map, so no further change events reach
        /// the store; the entry indexes themselves are left untouched.
        /// </summary>
        public void Dispose()
        {
            if (mFileWatchers != null)
            {                
                foreach(FileSystemWatcher fsw in mFileWatchers.Values)
                {
                    fsw.EnableRaisingEvents = false;
                    fsw.Dispose();
                    fsw.Changed -= FileWatcher_Change;
                    fsw.Created -= FileWatcher_Change;
                    fsw.Deleted -= FileWatcher_Change;
                }
                mFileWatchers.Clear();
            }
        }
        
        /// <summary>
        /// Loads Express Translators into the store
        /// </summary>
        public void Initialize()
        {
            // Full load under the lock; after this the indexes change only when CheckStoreState
            // reloads directories that the watchers have flagged.
            LoadTranslatorsWithLock();
        }
                
        /// <summary>
        /// Gets all Express Translator entries for the specified type of the
        /// matching version.
        /// </summary>
        /// <returns>
        /// All entries matching the type
        /// </returns>
        public IEnumerable<IExpressTranslatorEntry> GetMatchingEntries(string typeName, Version version)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            lock (mLock)
            {
                // Pending directory reloads are applied before the lookup, so the results reflect
                // any file change that is older than the quiet period.
                CheckStoreState();
                var matchingEntries = new List<IExpressTranslatorEntry>();
                List<ExpressTranslatorEntry> entries;
                // The exact name is tried first; the dictionary compares keys ignoring case.
                if (mEntriesFromType.TryGetValue(typeName, out entries))
                {
                    matchingEntries.AddRange(entries);
                }

                // If we are dealing with a complex type name, check if we can match on just the simple name
                if (IsComplexTypeName(typeName))
                {
                    // For an assembly-qualified name such as 'Ns.Widget, Lib', the part before the
                    // first comma, 'Ns.Widget', is looked up too. Its entries are appended after
                    // the exact matches, so both sets come back in one list.
                    typeName = GetSimpleTypeName(typeName);

                    if (mEntriesFromType.TryGetValue(typeName, out entries))
                    {
                        matchingEntries.AddRange(entries);
                    }
                }

                // A new list is returned, so callers can enumerate it after the lock is released;
                // an unknown type gives an empty list, not null.
                return matchingEntries;
            }
        }

        /// <summary>
        /// Gets an Express Translator entry for the specified type of the
        /// matching version.
        /// </summary>
        /// <returns>
        /// An entry matching the version and type.  Null if no entry exists
        /// </returns>
        public IExpressTranslatorEntry GetMatchingNewEntry(string id, Version version)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            lock (mLock)
            {
                CheckStoreState();
                if (mEntriesFromId.ContainsKey(id))
                {
                    // Keeps only versions strictly greater than the given one. Sorting descending
                    // and taking the last item picks the lowest of those. Example: entries 1.0,
                    // 1.2 and 2.0 queried with 1.0 give 1.2; queried with 2.0, nothing qualifies
                    // and the method returns null.
                    List<ExpressTranslatorEntry> entries = mEntriesFromId[id];
                    // Make sure there's a translator for the specified version exists
                    IExpressTranslatorEntry entry = entries.Where(e => e.Version > version)
                            .OrderByDescending(o => o.Version).LastOrDefault();

                    return entry;

                }
            }

            return null;
        }
        
        /// Loads Express Translators from the store directory
        private void LoadTranslatorsWithLock()
        {
            // Holding mLock means a query cannot see the indexes while they are being emptied and
            // refilled.
            lock (mLock)
            {
                LoadTranslators();
            }
        }

        /// Loads Express Translators from the store directory
        private void LoadTranslators()
        {
            // Clear all of the entries
            mEntriesFromType.Clear();
            // Both indexes are emptied together, so they always describe the same set of entries.
            mEntriesFromId.Clear();

            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                                            "ExpressTranslatorStore.LoadTranslators() - ENTER");

            // The provider's directories are read once into a list. Each directory loads in its
            // own try block, so an error in one is logged and the others still load.
            List<string> allDirectories = mDirectoryProvider.GetExpressTranslatorDirectories().ToList();
            foreach (string directory in allDirectories)
            {
                try
                {
                    ProcessDirectory(directory);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, 
                        $"{nameof(ExpressTranslatorStore)}.{nameof(ProcessDirectory)} - Error loading translators from directory: '{directory}'");
                    Diagnostic.PublishException(ex);
                }
            }
        }

        /// Clears all entry that belong to the specified directory
        private void ClearEntries(string directory)
        {
            // An entry belongs to the directory when its FileLocation starts with the directory
            // path, ignoring case. This also matches files in subdirectories, in line with the
            // recursive scan in ProcessDirectory.
            lock (mLock)
            {
                // Clear all of the entries from type store
                List<string> emptyTypeDictRemovalList = new List<string>();
                foreach (string typeName in mEntriesFromType.Keys)
                {
                    List<ExpressTranslatorEntry> entries = mEntriesFromType[typeName];
                    // Walking backwards means RemoveAt never shifts an entry that has not yet been
                    // checked.
                    for (int i = entries.Count - 1; i >= 0; i--)
                    {
                        if (entries[i].FileLocation.StartsWith(
                            directory,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            entries.RemoveAt(i);
                        }
                    }

                    // Clear the entries
                    if (entries.Count == 0)
                    {
                        // Empty keys are only collected here, because removing a key while
                        // enumerating Keys would make the enumeration throw; they are removed
                        // after the loop.
                        emptyTypeDictRemovalList.Add(typeName);
                    }
                }

                foreach (string typeName in emptyTypeDictRemovalList)
                {
                        mEntriesFromType.Remove(typeName);
                }

                // Clear all of the entries from id store
                var emptyIdDictRemovalList = new List<string>();
                // The same pruning runs for the id index, so a key leaves both dictionaries once
                // its last file is gone.
                foreach (string id in mEntriesFromId.Keys)
                {
                    var entries = mEntriesFromId[id];
                    for (var i = entries.Count - 1; i >= 0; i--)
                    {
                        if (entries[i].FileLocation.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                        {
                            entries.RemoveAt(i);
                        }
                    }

                    // Clear the entries
                    if (entries.Count == 0)
                    {
                        emptyIdDictRemovalList.Add(id);
                    }
                }

                foreach (var id in emptyIdDictRemovalList)
                {
                    mEntriesFromId.Remove(id);
                }
            }
        }

        /// Processes all the Express Translators in a specified directory
        private void ProcessDirectory(string directory)
        {
            // A missing directory is logged and skipped before any watcher is created for it.
            if (!Directory.Exists(directory))
            {
                Diagnostic.TraceWarning(TraceCategory.EXPRESS_TRANSLATORS, 
                    $"{nameof(ExpressTranslatorStore)}.{nameof(ProcessDirectory)}() - Directory does not exist: '{directory}'");

                return;
            }

            ///  Start watching this directory
            StartWatching(directory);

            // Every .cs file in the directory and its subdirectories is loaded, each in its own
            // try block, so one unreadable or unparsable file is logged without stopping the rest.
            string[] entryFiles = Directory.GetFiles(directory, "*.cs", SearchOption.AllDirectories);
            foreach (string entryFile in entryFiles)
            {
                try
                {
                    Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                        $"{nameof(ExpressTranslatorStore)}.{nameof(ProcessDirectory)}() - Processing directory: '{directory}'");
                    List<ExpressTranslatorEntry> entries = LoadTranslator(entryFile);
                    foreach (ExpressTranslatorEntry entry in entries)
                    {
                        List<ExpressTranslatorEntry> dictEntries;
                        
                        // Each entry is appended to both indexes, and a list is created the first
                        // time a native type name or id is seen. The same entry object goes into
                        // both lists.
                        if (!mEntriesFromType.TryGetValue(entry.NativeTypeName, out dictEntries))
                        {
                            dictEntries = new List<ExpressTranslatorEntry>();
                            // Nothing here removes existing entries, so a directory must be
                            // cleared before it is processed again. LoadTranslators empties both
                            // indexes and CheckStoreState calls ClearEntries first; otherwise
                            // entries would be duplicated.
                            mEntriesFromType.Add(entry.NativeTypeName, dictEntries);
                            
                        }

                        dictEntries.Add(entry);

                        List<ExpressTranslatorEntry> entriesForId;
                        
                        if (!mEntriesFromId.TryGetValue(entry.Id, out entriesForId))
                        {
                            entriesForId = new List<ExpressTranslatorEntry>();
                            mEntriesFromId.Add(entry.Id, entriesForId);
                        }

                        entriesForId.Add(entry);
                    }
                }
                catch (Exception e)
                {
                    Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, 
                        $"{nameof(ExpressTranslatorStore)}.{nameof(ProcessDirectory)} - Error loading translators from file: '{entryFile}'");

                    Diagnostic.PublishException(e);
                }
            }
        }

        /// <summary>
        /// This method will load the Express Translator entries from a file
        /// It will parse the file content and attempt to get the Express Translator
        /// entry meta data.
        /// </summary>
        /// <param name="file"></param>
        private List<ExpressTranslatorEntry> LoadTranslator(string file)
        {
            var entries = new List<ExpressTranslatorEntry>();

            string metadataFile;
            IEnumerable<ExpressTranslatorEntry> etEntries;

            // A metadata file named after the code file with CODE_METADATA_EXTENSION appended
            // takes priority; the source is parsed only when no such file exists.
            if (TryGetMetadataFile(file, out metadataFile))
            {
                etEntries = GetMetadataEntries(metadataFile);
            }
            else
            {
                etEntries = GetEntriesFromCode(file);
            }

            // GetMetadataEntries returns null for metadata that has no id or version, and that
            // case also yields an empty list here.
            if (etEntries != null)
            {
                entries.AddRange(etEntries);
            }

            return entries;
        }

        /// <summary>
        /// Determines if there's an associated metadata file for the specified
        /// translator file.  If found returns the full path to the file
        /// </summary>
        /// <param name="translatorFile"></param>
        /// <param name="metadataFile"></param>
        /// <returns></returns>
        private bool TryGetMetadataFile(string translatorFile, out string metadataFile)
        {
            // Only the file's existence is checked; its content is validated later by
            // GetMetadataEntries.
            metadataFile = translatorFile + ExpressTranslatorConsts.CODE_METADATA_EXTENSION;
            return File.Exists(metadataFile);
        }

        /// <summary>
        /// Load the Express Translator entries from the specified metadata file
        /// </summary>
        /// <param name="metadataFile">Full path to metadata file</param>
        /// <returns></returns>
        private IEnumerable<ExpressTranslatorEntry> GetMetadataEntries(string metadataFile)
        {
            var results = new List<ExpressTranslatorEntry>();

            try
            {
                var metaData = ExpressTranslatorMetadataHelper.ReadMetadata(metadataFile);
                // Id and version are required because entries are indexed by id and compared by
                // version.
                if (string.IsNullOrEmpty(metaData.Id) || string.IsNullOrEmpty(metaData.Version))
                {
                    Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, "Invalid store metadata file: " + metadataFile);
                    // Null marks an invalid file, while an empty list means no types;
                    // LoadTranslator treats both as no entries.
                    return null;
                }

                // Removing the metadata extension from the end recovers the code file path, which
                // becomes each entry's FileLocation and, without extension, its Name.
                var codeFile = metadataFile.Remove(metadataFile.Length - ExpressTranslatorConsts.CODE_METADATA_EXTENSION.Length, ExpressTranslatorConsts.CODE_METADATA_EXTENSION.Length);

                // One entry is produced per supported native type; all of them share the id,
                // version, author and target type.
                foreach (var typeInfo in metaData.SupportedTypes)
                {
                    // Every type shares metaData.Version, so a malformed version string makes new
                    // Version throw on the first type, and the catch below then returns an empty
                    // list.
                    var entry = new ExpressTranslatorEntry()
                        {
                            Name = Path.GetFileNameWithoutExtension(codeFile),
                            Id = metaData.Id,
                            Version = new Version(metaData.Version),
                            Author = metaData.Author,
                            FileLocation = codeFile,
                            TargetType = metaData.ControlTargetTypeName,
                            NativeTypeName = typeInfo.TypeName
                        };

                    Version parsedVersion;
                    // A blank bound is left unset. An unparsable bound is logged and also left
                    // unset, so the entry still loads with no limit on that side.
                    if (!string.IsNullOrWhiteSpace(typeInfo.MinimumVersion))
                    {
                        if (Version.TryParse(typeInfo.MinimumVersion, out parsedVersion))
                        {
                            entry.MinimumNativeVersion = parsedVersion;
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS,
                                                    $"Error parsing {nameof(typeInfo.MinimumVersion)} from '{metadataFile}', NativeType: '{nameof(entry.NativeTypeName)} Value: '{typeInfo.MinimumVersion}'");
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(typeInfo.MaximumVersion))
                    {
                        if (Version.TryParse(typeInfo.MaximumVersion, out parsedVersion))
                        {
                            entry.MaximumNativeVersion = parsedVersion;
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS,
                                                    $"Error parsing {nameof(typeInfo.MaximumVersion)} from '{metadataFile}', NativeType: '{nameof(entry.NativeTypeName)} Value: '{typeInfo.MaximumVersion}'");
                        }
                    }

                    results.Add(entry);
                }
            }
            catch (Exception e)
            {
                // This catch also covers a metadata file that cannot be read; whatever entries
                // were built before the failure are still returned.
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, 
                    "Error parsing metafile associated with '" + metadataFile + "'");

                Diagnostic.PublishException(e);
            }

            return results;
        }

        /// <summary>
        /// Parse the specified Express Translator file and marshal information into
        /// an Express Translator entry
        /// </summary>
        /// <param name="file">Full path to an Express Translator file</param>
        /// <returns>If successful an Express Translator entry</returns>
        private IEnumerable<ExpressTranslatorEntry> GetEntriesFromCode(string file)
        {
            // The file is read whole and parsed with Roslyn; only classes found under namespace
            // declarations are examined.
            string fileContent = File.ReadAllText(file);

            var entries = new List<ExpressTranslatorEntry>();

            //build up the syntax tree from the string passed in
            var tree = CSharpSyntaxTree.ParseText(fileContent);
            foreach (var @namespace in tree.GetRoot().DescendantNodes().OfType<NamespaceDeclarationSyntax>())
            {
                foreach (var declaredClass in @namespace.DescendantNodes().OfType<ClassDeclarationSyntax>())
                {
                    // number counts how many of the two required attributes were recognized on
                    // this class; the entry is kept only when the count reaches 2.
                    int number = 0; //check for both translator and native attributes
                    var entry = new ExpressTranslatorEntry();
                    foreach (var attribute in declaredClass.DescendantNodes().OfType<AttributeSyntax>())
                    {
                        // An attribute matches when its written name contains the attribute type
                        // name without the 'Attribute' suffix, so both the short and the full
                        // spelling match.
                        if (attribute.Name.ToString().Contains(typeof(ExpressTranslatorAttribute).Name.Replace("Attribute", string.Empty)))
                        {
                            //get values within the "ExpressTranslatorAttribute" attribute block
                            var children = new List<LiteralExpressionSyntax>(attribute.DescendantNodes().OfType<LiteralExpressionSyntax>());
                            // Exactly two literal arguments are expected: the id first, then the
                            // version. An unparsable version leaves Version unset, but the
                            // attribute still counts.
                            if (children.Count == 2)
                            {
                                ++number;
                                entry.Id = children[0].Token.ValueText; //get the ID

                                Version version;
                                if (Version.TryParse(children[1].Token.ValueText, out version)) //try to get the version
                                {
                                    entry.Version = version;
                                }
                            }
                        }
                        else if (attribute.Name.ToString().Contains(typeof(NativeTypeAttribute).Name.Replace("Attribute", string.Empty)))
                        {
                            var children = new List<LiteralExpressionSyntax>(attribute.DescendantNodes().OfType<LiteralExpressionSyntax>());
                            // Exactly three literals are expected: the native type name, then the
                            // minimum and maximum native versions. Here the entry name is the
                            // namespace plus the class name, not the file name used for metadata
                            // entries.
                            if (children.Count == 3)
                            {
                                ++number;
                                entry.Name = @namespace.Name + "." + declaredClass.Identifier.ToString();
                                entry.NativeTypeName = children[0].Token.ValueText;
                                // The target interface is read from the class's source text rather
                                // than from the syntax tree.
                                entry.TargetType = GetTargetInterfaceType(declaredClass.ToString(), declaredClass.Identifier.ToString()); // get the control target
                                entry.FileLocation = file;
                                Version version;
                                if (Version.TryParse(children[1].Token.ValueText, out version)) //try to get the minimum native version
                                {
                                    entry.MinimumNativeVersion = version;
                                }
                                if (Version.TryParse(children[2].Token.ValueText, out version)) //try to get the maximum native version
                                {
                                    entry.MaximumNativeVersion = version;
                                }
                            }
                        }
                        // Attribute scanning stops as soon as both attributes have been found.
                        if (number == 2) break;
                    }
                    if (number == 2) entries.Add(entry); // add entry if both attributes are found
                }
            }
            return entries;
        }
        /// <summary>
        /// gets the name of the interface that the express translator will target
        /// </summary>
        /// <param name="classText">class declaration written in c# code</param>
        /// <param name="classIdentifier">name of the class</param>
        /// <returns></returns>
        private string GetTargetInterfaceType(string classText, string classIdentifier)
        {
            if (string.IsNullOrEmpty(classText))
            {
                throw new ArgumentNullException(nameof(classText));
            }

            // Returns empty unless 'class' followed by one space and the identifier appears in the
            // text exactly as written.
            var start = classText.IndexOf("class " + classIdentifier);
            if (start < 0)
            {
                return string.Empty;
            }
            // The base list is taken as the text between the first ':' and the first '{'. Example:
            // 'class Foo : Base, Ns.IButtonTarget {' gives ' Base, Ns.IButtonTarget ', which
            // splits into 'Base' and 'Ns.IButtonTarget'.
            var end = classText.IndexOf(":");
            if (end < 0)
            {
                return string.Empty;
            }
            var end_number = classText.IndexOf("{");
            if (end_number < 0)
            {
                return string.Empty;
            }
            string extendString = classText.Substring(end + 1, end_number - end - 1);
            string[] extendStringContent = extendString.Split(",".ToCharArray());
            if(extendStringContent.Length == 0)
            {
                return string.Empty;
            }
            foreach (string s_1 in extendStringContent)
            {
                string st = s_1.Trim(); // remove excess space
                string[] namespaceContent = st.Split(".".ToCharArray());
                if (namespaceContent.Length == 0)
                {
                    continue;
                }
                // Only the last dotted segment is tested, so 'Ns.IButtonTarget' yields
                // 'IButtonTarget'. The first name that starts with 'I' and ends with 'Target'
                // wins; an empty string means none was found.
                var namespaceContentLast = namespaceContent[namespaceContent.Length - 1];
                if (namespaceContentLast.StartsWith("I") && namespaceContentLast.EndsWith("Target"))
                {
                    return namespaceContentLast;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Will watching the specified directory for changes in any of the Express Translator
        /// files within.
        /// </summary>
        private void StartWatching(string directory)
        {
            lock (mLock)
            {
                // Keys compare ignoring case, so a directory reloaded by CheckStoreState keeps its
                // existing watcher instead of gaining a second one.
                if (mFileWatchers.ContainsKey(directory))
                {
                    return;
                }

                // Create a file system watch to find translator updates
                var fileWatcher = new FileSystemWatcher(directory);
                fileWatcher.IncludeSubdirectories = true;
                // Created, Deleted and Changed all go to one handler, which only needs the path.
                // Subdirectories are watched to match the recursive file scan.
                fileWatcher.NotifyFilter = NotifyFilters.FileName |
                                                          NotifyFilters.LastWrite;
                fileWatcher.Changed += FileWatcher_Change;
                fileWatcher.Created += FileWatcher_Change;
                fileWatcher.Deleted += FileWatcher_Change;
                // Events are enabled only after all handlers are attached; from here the watcher
                // is held in mFileWatchers and released in Dispose.
                fileWatcher.EnableRaisingEvents = true;
                mFileWatchers.Add(directory, fileWatcher);
            }
        }

        /// <summary>
        /// Returns a value indicating if the specified type name is a simple or complex type name
        /// </summary>
        /// <param name="typeName">Type name to check</param>
        private bool IsComplexTypeName(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            // A comma marks an assembly-qualified name such as 'Ns.Widget, Lib'.
            return typeName.Contains(',');
        }

        /// <summary>
        /// Returns the simple type name from a full type name
        /// </summary>
        /// <param name="fullTypeName">Full type name to parse</param>
        private string GetSimpleTypeName(string fullTypeName)
        {
            if (string.IsNullOrWhiteSpace(fullTypeName))
            {
                throw new ArgumentNullException("fullTypeName");
            }

            // Example: 'Ns.Widget, Lib, Version=1.0' yields 'Ns.Widget'; the space after the comma
            // lands in the discarded part, so no trimming is needed.
            var parts = fullTypeName.Split(','.ToString().ToCharArray());
            return parts[0];
        }

        /// <summary>
        /// Checks to see if the store is up to date with directory changes
        /// </summary>
        private void CheckStoreState()
        {
            /// If there's nothing to update just return
            if (mModifiedDirectories.Count == 0)
            {
                // With no flagged directories the method returns at once, so the quiet-period
                // check is skipped.
                return;
            }

            /// We need to allow the store modifications to complete
            if (DateTime.Now < mLastChangeTime.AddSeconds(STORE_UPDATE_DELAY_SECS))
            {
                // Until STORE_UPDATE_DELAY_SECS have passed since the latest file event, queries
                // see the previous contents. Example: a last event at t=5 means the first reload
                // can happen at t=35.
                return;
            }

            /// Process the directory updates
            lock (mLock)
            {
                // Each flagged directory is cleared and then fully rescanned, so entries for
                // deleted files disappear as well. Callers already hold mLock, and a C# lock can
                // be taken again by the thread that holds it.
                foreach (string directory in mModifiedDirectories)
                {
                    ClearEntries(directory);
                    ProcessDirectory(directory);
                }

                // The list is emptied only after every flagged directory has been reloaded.
                mModifiedDirectories.Clear();
            }
        }

        /// Event hander for file watcher events        
        private void FileWatcher_Change(object sender, FileSystemEventArgs e)
        {
            /// We need to wait for file modifications to complete before
            /// we update the store
            mLastChangeTime = DateTime.Now;

            /// Check the modified directories
            lock (mLock)
            {
                // The path is assigned to the first watched directory that is a prefix of it. A
                // directory that is already flagged is not added again, so each one is reloaded
                // once per quiet period.
                foreach (string directory in mFileWatchers.Keys)
                {
                    if (e.FullPath.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                    {
                        if (mModifiedDirectories.Contains(directory, StringComparer.OrdinalIgnoreCase))
                        {
                            break;
                        }

                        mModifiedDirectories.Add(directory);
                        break;
                    }
                }
            }

            // Only the change type is traced, not the path.
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                                                "Store file change detected - file " +
                                                e.ChangeType.ToString().ToLower());
        }
    }
}
