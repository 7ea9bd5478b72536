/*
 * Keeps, for each type, a list of standard properties and methods that ships with the application,
 * plus the user's own additions, and saves those additions to a JSON file in the user's
 * application folder. The first read of Model builds the list: the shipped settings are loaded,
 * the user file is merged into them, and the result becomes model objects. Lookups walk up a
 * type's base types, so a type with no entry of its own uses its nearest listed ancestor's entry.
 * Each change writes the user file again through Save, which keeps only what differs from the
 * shipped settings.
 */
using RaltaRix.ApplicationFramework;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(IStandardMembersService), ServiceType.Global, SupportedContainers.Studio)]
    public class StandardMembersService : IStandardMembersService
    {
        #region Fields

        private const string CUSTOM_FILE_NAME = "TorrovioCustomMembersConfig.json";
        private readonly ILogger mLogger;
        private readonly IConfigurationService mConfigurationService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IFileService mFileService;
        /// <summary>
        /// Built lazily by the Model property, so every public member that touches Model triggers
        /// the first load.
        /// </summary>
        private StandardMembersModel mModel;
        private string mCustomFilePath;
        /// <summary>
        /// Full names from the shipped settings only, captured before user types are merged in.
        /// Save uses it to tell shipped types from user-added ones. It stays empty if loading the
        /// shipped settings fails, and then every type is saved whole.
        /// </summary>
        private HashSet<string> mStandardTypeNames = new HashSet<string>();


        #endregion

        #region Properties

        /// <summary>
        /// On the first read, GetModel loads and merges both sources. Later reads return the cached
        /// instance, so changes in the files after that are not picked up.
        /// </summary>
        public StandardMembersModel Model { get => mModel ?? (mModel = GetModel()); }
        protected internal string CustomFilePath
        {
            get
            {
                if (mCustomFilePath == null)
                {
                    // Worked out once and cached. It is used both to read the user file at load
                    // time and to write it on each change.
                    mCustomFilePath = mFileService.CombinePaths(mConfigurationLocationService.GetUserLocation(ConfigurationLocation.Application),
                                                                CUSTOM_FILE_NAME);
                }

                return mCustomFilePath;
            }
        }

        #endregion

        #region Construction and Overrides

        public StandardMembersService(ILogger logger,
                                      IConfigurationService configurationService,
                                      IPersistenceService persistenceService,
                                      IConfigurationLocationService configurationLocationService,
                                      IFileService fileService)
        {
            mLogger = logger;
            mConfigurationService = configurationService;
            mPersistenceService = persistenceService;
            mConfigurationLocationService = configurationLocationService;
            mFileService = fileService;
        }

        #endregion

        #region Implementation of: IStandardMembersService

        public bool DefaultToStandardView { get => Model.DefaultToStandardView; }

        public void AddProperty(Type type, string propertyName)
        {
            if (type == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // Only an exact match on this type's full name counts here. A base type's entry is not
            // reused, because the new property must belong to this type alone.
            StandardTypeModel standardTypeModel = Model.Types.FirstOrDefault(tm => tm.FullName == type.FullName);

            if (standardTypeModel == null)
            {
                // The nearest ancestor's members are copied in, so a new entry for a derived type
                // still shows what the base type showed. If no ancestor is listed, the new entry
                // starts empty.
                StandardTypeModel baseTypeModel = GetTypeModel(type);
                var newTypeModel = new StandardTypeModel
                {
                    FullName = type.FullName
                };
                baseTypeModel?.Properties.ForEach(p => { newTypeModel.Properties.Add(p); });
                baseTypeModel?.Methods.ForEach(m => { newTypeModel.Methods.Add(m); });
                standardTypeModel = newTypeModel;
                Model.Types.Add(standardTypeModel);
            }

            // A name already present, whether shipped or user-added, ends the call without saving.
            foreach (var property in standardTypeModel.Properties)
            {
                if (property.Name == propertyName)
                {
                    return;
                }
            }

            standardTypeModel.Properties.Add(new StandardPropertyModel
            {
                Name = propertyName,
                IsUserDefined = true
            });

            Save();
        }

        public void RemoveProperty(Type type, string propertyName)
        {
            if (type == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // This lookup walks base types, so the entry found, and the property removed, may
            // belong to the nearest listed ancestor rather than to this type.
            StandardTypeModel standardTypeModel = GetTypeModel(type);

            if (standardTypeModel == null)
            {
                return;
            }

            StandardPropertyModel property = standardTypeModel.Properties.FirstOrDefault(p => p.Name == propertyName);

            if (property == null)
            {
                return;
            }

            // Shipped properties can't be removed. Only those the user added go.
            if (!property.IsUserDefined)
            {
                return;
            }

            standardTypeModel.Properties.Remove(property);
            Save();
        }

        public IEnumerable<StandardPropertyModel> GetProperties(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            StandardTypeModel standardTypeModel = GetTypeModel(type);

            // Returns null when neither the type nor any base type has an entry. It is not an
            // empty sequence.
            return standardTypeModel?.Properties;
        }

        public IEnumerable<StandardMethodModel> GetMethods(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var standardTypeModel = GetTypeModel(type);

            return standardTypeModel?.Methods;
        }

        public void AddType(Type newType)
        {
            if (newType == null)
            {
                return;
            }

            // Returns early if the type or any ancestor already has an entry. A class derived from
            // a listed type therefore gets no entry of its own.
            StandardTypeModel standardTypeModel = GetTypeModel(newType);
            if (standardTypeModel != null)
            {
                return;
            }

            StandardTypeModel newStandardTypeModel = new StandardTypeModel
            {
                FullName = newType.FullName
            };
            // The name is absent from mStandardTypeNames, so Save writes this entry even though it
            // has no members.
            Model.Types.Add(newStandardTypeModel);

            Save();
        }

        public void CopyType(Type standardType, Type newType)
        {
            if (standardType == null || newType == null)
            {
                return;
            }

            // The source entry may come from an ancestor of standardType. Copying stops if neither
            // it nor any ancestor is listed.
            StandardTypeModel standardTypeModel = GetTypeModel(standardType);

            if (standardTypeModel == null)
            {
                return;
            }

            // The copy is skipped if the target, or any of its ancestors, already has an entry.
            StandardTypeModel existingStandardTypeModel = GetTypeModel(newType);

            if (existingStandardTypeModel != null)
            {
                return;
            }

            var newStandardTypeModel = new StandardTypeModel()
            {
                FullName = newType.FullName
            };

            standardTypeModel.Properties.ForEach(p => { newStandardTypeModel.Properties.Add(p); });
            standardTypeModel.Methods.ForEach(m => { newStandardTypeModel.Methods.Add(m); });

            Model.Types.Add(newStandardTypeModel);

            Save();
        }

        #endregion

        #region Implementation

        private StandardMembersModel GetModel()
        {
            var model = new StandardMembersModel();
            StandardMembersConfig standardMembersConfig;

            // If loading fails, an empty model is returned and the user file is never read. Later
            // saves then write only what was added after that point.
            if (!mConfigurationService.Load(out standardMembersConfig))
            {
                mLogger.LogError<StandardMembersService>(StudioLoggerConsts.DESIGN, "Failed to load Standard Properties configuration settings.");
                return model;
            }

            // Taken before LoadCustomProperties appends user-only types, so those types never
            // count as standard.
            mStandardTypeNames = new HashSet<string>(standardMembersConfig.Types.Select(t => t.FullName));
            LoadCustomProperties(standardMembersConfig);

            model.DefaultToStandardView = standardMembersConfig.DefaultToStandardView;
            foreach (var typeConfig in standardMembersConfig.Types)
            {
                var typeModel = new StandardTypeModel
                {
                    FullName = typeConfig.FullName
                };

                typeConfig.Properties.ForEach(property =>
                {
                    typeModel.Properties.Add(new StandardPropertyModel
                    {
                        Name = property.Name,
                        IsUserDefined = property.IsUserDefined
                    });
                });

                typeConfig.Methods.ForEach(method =>
                {
                    typeModel.Methods.Add(new StandardMethodModel
                    {
                        Name = method.Name,
                        Parameters = method.Parameters,
                        Return = method.Return
                    });
                });

                model.Types.Add(typeModel);
            }

            return model;
        }

        /// <summary>
        /// Merges the user file into the shipped settings in place, and clears from the user file
        /// any property that the shipped settings now define themselves.
        /// </summary>
        private void LoadCustomProperties(StandardMembersConfig standardMembersConfig)
        {
            StandardMembersConfig customStandardMembersConfig;

            if (mFileService.FileExists(CustomFilePath))
            {
                customStandardMembersConfig = mPersistenceService.Load<StandardMembersConfig>(CustomFilePath);
                // When the user file exists, its view setting overrides the shipped one.
                standardMembersConfig.DefaultToStandardView = customStandardMembersConfig.DefaultToStandardView;
            }
            else
            {
                customStandardMembersConfig = new StandardMembersConfig();
            }

            bool modified = false;
            foreach (var customTypeConfig in customStandardMembersConfig.Types)
            {
                StandardTypeConfig standardTypeConfig = standardMembersConfig.Types.FirstOrDefault(t => t.FullName == customTypeConfig.FullName);

                if (standardTypeConfig == null)
                {
                    // A type found only in the user file is appended whole, methods included.
                    standardMembersConfig.Types.Add(customTypeConfig);
                    continue;
                }

                // The loop runs backwards so that RemoveAt does not shift later, unvisited items.
                // For example, removing index 2 of 3 leaves indices 0 and 1 unchanged.
                for (int i = customTypeConfig.Properties.Count - 1; i >= 0; i--)
                {
                    var propertyConfig = customTypeConfig.Properties[i];
                    // The property is already shipped for this type, so the user copy is
                    // redundant. It is dropped from the user file and not added twice.
                    if (standardTypeConfig.Properties.Any(existingProperty => existingProperty.Name == propertyConfig.Name))
                    {
                        modified = true;
                        customTypeConfig.Properties.RemoveAt(i);
                    }
                    else
                    {
                        standardTypeConfig.Properties.Add(propertyConfig);
                    }
                }
            }

            if (modified)
            {
                // Shipped types left with no user properties are dropped. User-only types stay
                // even when empty, matching what Save writes.
                customStandardMembersConfig.Types = customStandardMembersConfig.Types.Where(t => t.Properties.Count > 0 || !mStandardTypeNames.Contains(t.FullName)).ToList();
                // Writes the user file only when something was removed. A file that merged with no
                // conflicts is left unchanged.
                mPersistenceService.Save(CustomFilePath, customStandardMembersConfig);
            }
        }

        /// <summary>
        /// Rebuilds the whole user file from Model. For example, a shipped type with shipped
        /// property X and user property Y is written with only Y, and a shipped type holding only X
        /// is left out. The returned success flag is ignored by every caller.
        /// </summary>
        private bool Save()
        {
            var standardTypeConfigs = new List<StandardTypeConfig>();
            foreach (var typeModel in Model.Types)
            {
                var typeConfig = new StandardTypeConfig
                {
                    FullName = typeModel.FullName
                };

                // A type the standard configuration lacks is kept whole: its copied properties and methods too.
                bool isStandardType = mStandardTypeNames.Contains(typeModel.FullName);
                typeModel.Properties.Where(property => property.IsUserDefined || !isStandardType).ForEach(property =>
                {
                    typeConfig.Properties.Add(new StandardPropertyConfig
                    {
                        Name = property.Name,
                        IsUserDefined = property.IsUserDefined
                    });
                });

                // Methods of shipped types are never written. They always come from the shipped
                // settings.
                typeModel.Methods.Where(method => !isStandardType).ForEach(method =>
                {
                    typeConfig.Methods.Add(new StandardMethodConfig
                    {
                        Name = method.Name,
                        Parameters = method.Parameters,
                        Return = method.Return
                    });
                });

                // Keeps shipped types only when they carry user properties. User-only types are
                // always kept.
                if (typeConfig.Properties.Count > 0 || !isStandardType)
                {
                    standardTypeConfigs.Add(typeConfig);
                }
            }

            var standardMembersConfig = new StandardMembersConfig
            {
                DefaultToStandardView = Model.DefaultToStandardView,
                Types = standardTypeConfigs
            };

            return mPersistenceService.Save(CustomFilePath, standardMembersConfig);
        }

        /// <summary>
        /// Walks from the type up through its base types and returns the first entry found. For
        /// example, with Derived : Base and only Base listed, a call with Derived returns Base's
        /// entry. Returns null once the walk goes past object.
        /// </summary>
        private StandardTypeModel GetTypeModel(Type type)
        {
            while (type != null)
            {
                StandardTypeModel standardTypeModel = Model.Types.FirstOrDefault(tm => tm.FullName == type.FullName);

                if (standardTypeModel != null)
                {
                    return standardTypeModel;
                }

                type = type.BaseType;
            }

            return null;
        }


        #endregion
    }
}
