/*
 * Holds the attribute definitions for every observed type of one framework, keyed by type full
 * name, and builds them by layered loading from files. A file may list other files in Import as a
 * comma-separated string. LoadTadWithOriginalArtifacts loads each listed file recursively and
 * merges it with ApplyLayer, so entries in the importing file win, and it also returns untouched
 * copies of every file. Instance members that read or change the type map or Import take mLock.
 * UpdateAttributes holds that same lock while every ghost refreshes against the framework's
 * dictionary, obtained from UnifiedTypeAttributeDictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Xray.Cryptography;
using Newtonsoft.Json.Linq;
using Torrovio.Xray.DataLoaders;
using RaltaRix.Services;
using RaltaRix;

namespace Torrovio.Xray
{
    public class TypeAttributeDictionary : ILayeredData<TypeAttributeDictionary, string>
    {
        public const string DEFAULT_FILE_PREFIX = "Torrovio.Default.";
        public const string MASTER_FILE_PREFIX = "Torrovio.Master.";

        private const string CLASS_NAME = "TypeAttributeDictionary";
        /// <summary>
        /// Weight reported for an attribute with no stored entry; "Type" always gets TYPE_WEIGHT
        /// instead.
        /// </summary>
        private const int DEFAULT_WEIGHT = 0;
        public const int TYPE_WEIGHT = 100000;

        /// <summary>
        /// File names are built as prefix, framework name, a dot and this extension; for example,
        /// GetDefaultFileName("Web") gives "Torrovio.Default.Web.xrayTad".
        /// </summary>
        public static string FileExtension => "xrayTad";

        public string Version => "1";

        /// <summary>
        /// Path of file to merge with current file.
        /// </summary>
        public string Import
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by type full name, the same form that GetSupportedTypeName returns.
        /// </summary>
        public Dictionary<string, AttributeCollection> TypeAttributes
        {
            get;
            set;
        }

        /// <summary>
        /// Guards TypeAttributes and Import. Monitor locks are re-entrant, so locked methods here
        /// can call each other, as AddTypeAttribute does with AddType.
        /// </summary>
        private readonly object mLock = new object();

        /// <summary>
        /// Maps adapter id to checksum; SaveAdapterChecksum writes entries into the stored file
        /// instead of into this dictionary.
        /// </summary>
        public Dictionary<string, string> AdapterChecksums { get; set; } = new Dictionary<string, string>();

        // Used when reading from JSON.
        public TypeAttributeDictionary()
        {
            TypeAttributes = new Dictionary<string, AttributeCollection>();
        }

        /// <summary>
        /// Builds an independent snapshot: each attribute is cloned without a Ghost or services, so
        /// later merges into other do not reach this copy, and the per-kind AttributesByType
        /// indexes are not carried over. Checksums are copied entry by entry, and a null source
        /// dictionary leaves an empty one.
        /// </summary>
        public TypeAttributeDictionary(TypeAttributeDictionary other)
        {
            Import = other.Import;
            AdapterChecksums = new Dictionary<string, string>();
            if (other.AdapterChecksums != null)
            {
                foreach (var a in other.AdapterChecksums)
                {
                    AdapterChecksums.Add(a.Key, a.Value);
                }
            }
            TypeAttributes = new Dictionary<string, AttributeCollection>();
            foreach (var kvp in other.TypeAttributes)
            {
                AttributeCollection newCollection = new AttributeCollection(kvp.Value.BaseTypeName);
                foreach (var attributeKvp in kvp.Value.AttributeCollectionDictionary)
                {
                    newCollection.AttributeCollectionDictionary.Add(attributeKvp.Key, attributeKvp.Value.Clone(null, null));
                }
                TypeAttributes.Add(kvp.Key, newCollection);
            }
        }

        public static string GetDefaultFileName(string frameworkName)
        {
            return DEFAULT_FILE_PREFIX + frameworkName + "." + FileExtension;
        }

        public static string GetMasterFileName(string frameworkName)
        {
            return MASTER_FILE_PREFIX + frameworkName + "." + FileExtension;
        }


        /// <summary>
        /// Fills Import only when it is empty and a name is given, and returns whether it did, so
        /// an existing import list is never overwritten.
        /// </summary>
        public bool SetDefaultLayer(string defaultLayerName)
        {
            bool retVal = false;
            if(string.IsNullOrEmpty(Import) && !string.IsNullOrEmpty(defaultLayerName))
            {
                Import = defaultLayerName;
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Apply new layer on top of existing layer.
        /// </summary>
        /// <param name="newLayer"></param>
        /// <returns></returns>
        public TypeAttributeDictionary ApplyLayer(TypeAttributeDictionary newLayer)
        {
            // Despite the parameter name, this instance's entries are written into newLayer,
            // replacing same-named attributes there, and newLayer is returned; this instance's
            // checksums also replace newLayer's. Type collections missing from newLayer are added
            // by reference, not copied. Example: if this has Button.Text with weight 5 and
            // newLayer has Button.Text with weight 1 plus Button.Width, the result has Text with
            // weight 5 and keeps Width.
            lock (mLock)
            {
                newLayer.AdapterChecksums = this.AdapterChecksums;
                foreach (var kvp in TypeAttributes)
                {
                    string newLayerTypeName = kvp.Key;
                    AttributeCollection newLayerAttributeCollection = kvp.Value;

                    // This particular module does not exist in the base layer.
                    if (!newLayer.TypeAttributes.ContainsKey(newLayerTypeName))
                    {
                        newLayer.TypeAttributes.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        // Reference the existing modules attributes.
                        AttributeCollection baseLayerAttributeCollection = newLayer.TypeAttributes[newLayerTypeName];

                        foreach (var toApplyAttribute in newLayerAttributeCollection.AttributeCollectionDictionary)
                        {
                            string toApplyAttributeName = toApplyAttribute.Key;
                            TypeAttribute newLayerTypeAttribute = toApplyAttribute.Value;

                            // Modify this attribute to have the highest weight.
                            TypeAttribute existingLayerAttribute;
                            if (baseLayerAttributeCollection.AttributeCollectionDictionary.TryGetValue(newLayerTypeAttribute.AttributeName, out existingLayerAttribute))
                            {
                                if (existingLayerAttribute != null)
                                {
                                    // Replacement removes the old entry and then adds the new one,
                                    // keyed by each object's AttributeName rather than by the
                                    // source dictionary key.
                                    baseLayerAttributeCollection.AttributeCollectionDictionary.Remove(existingLayerAttribute.AttributeName);
                                    baseLayerAttributeCollection.AttributeCollectionDictionary.Add(newLayerTypeAttribute.AttributeName, newLayerTypeAttribute);
                                }
                            }
                            else
                            {
                                baseLayerAttributeCollection.AttributeCollectionDictionary.Add(newLayerTypeAttribute.AttributeName, newLayerTypeAttribute);
                            }
                        }
                    }
                }

                return newLayer;
            }
        }
        /// <summary>
        /// Check whether this tad has multiple layers embedded into it.
        /// </summary>
        /// <returns></returns>
        public bool HasEmbeddedLayers()
        {
            lock (mLock)
            {
                return !string.IsNullOrEmpty(Import);
            }
        }

        /// <summary>
        /// Determine what layers this view has embedded into it.
        /// </summary>
        /// <returns></returns>
        public string[] RetrieveEmbeddedLayers()
        {
            lock (mLock)
            {
                // Splits without trimming, so "A, B" yields "A" and " B".
                if (!string.IsNullOrEmpty(Import))
                {
                    return Import.Split(',');
                }
                else
                {
                    return new string[0];
                }
            }
        }

        /// <summary>
        /// Clears all merged tads except for the original tad.
        /// </summary>
        public void ClearImports()
        {
            lock (mLock)
            {
                Import = String.Empty;
            }
        }

        /// <summary>
        /// Import a path of a file to use in conjunction with the base tad.
        /// </summary>
        /// <param name="importFilePath"> path of file where to import merge.</param>
        public void AddImport(string importFilePath)
        {
            lock (mLock)
            {
                if (string.IsNullOrEmpty(Import))
                {
                    Import = importFilePath;
                }
                else
                {
                    // The duplicate check ignores case, so adding "a.xrayTad" when "A.xrayTad" is
                    // already listed leaves Import unchanged.
                    string[] embeddedLayers = Import.Split(',');
                    foreach(string layer in embeddedLayers)
                    {
                        if (layer.Equals(importFilePath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return;
                        }
                    }
                    Import = Import + "," + importFilePath;
                }
            }
        }

        /// <summary>
        /// Walks from controlType up through its base types and returns the first full name
        /// registered here. With no match it returns controlType's own full name, so the result is
        /// always a key to try. Example: if only a base type Control is registered, a derived type
        /// resolves to Control's full name.
        /// </summary>
        public string GetSupportedTypeName(Type controlType)
        {
            lock (mLock)
            {
                //Look up the inheritence chain for a match
                for (Type tempType = controlType; tempType != null; tempType = tempType.BaseType)
                {
                    string usedTypeName = tempType.FullName;
                    if (TypeAttributes.ContainsKey(usedTypeName))
                    {
                        return usedTypeName;
                    }
                }

                return controlType.FullName;
            }
        }
        /// <summary>
        /// Looks up TypeName directly first, then walks the base types of the type resolved from
        /// AssemblyQualifiedTypeName, starting with its immediate base. Returns the stored
        /// collection itself, not a copy, or null when nothing in the chain is registered. The
        /// fallback expects AssemblyQualifiedTypeName to resolve through Type.GetType.
        /// </summary>
        public AttributeCollection GetCurrentAttributes(string TypeName, string AssemblyQualifiedTypeName)
        {
            lock(mLock)
            {
                AttributeCollection typeAttributes;
                if (TypeAttributes.TryGetValue(TypeName, out typeAttributes))
                {
                    return typeAttributes;
                }

                // if necessary, go through inheritance looking through the base classes
                // to determine if the type name exists under those bases
                for (Type tempType = Type.GetType(AssemblyQualifiedTypeName).BaseType; tempType != null; tempType = tempType.BaseType)
                {
                    if (TypeAttributes.TryGetValue(tempType.FullName, out typeAttributes))
                    {
                        return typeAttributes;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Add Type. If type exists, do nothing.
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="baseTypeName"></param>
        /// <returns></returns>
        public AttributeCollection AddType(string typeName, string baseTypeName)
        {
            lock (mLock)
            {
                // An existing type returns its collection unchanged, and baseTypeName is ignored
                // in that case.
                if (TypeAttributes.ContainsKey(typeName))
                {
                    return TypeAttributes[typeName];
                }
                AttributeCollection attributeCollection = new AttributeCollection(baseTypeName);
                TypeAttributes.Add(typeName, attributeCollection);
                return attributeCollection;
            }
        }

        public bool RemoveType(string typeName)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(typeName))
                {
                    return false;
                }
                TypeAttributes.Remove(typeName);
                return true;
            }
        }

        public bool AddTypeAttribute(string typeName, string baseTypeName, TypeAttribute typeAttribute)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(typeName))
                {
                    AddType(typeName, baseTypeName);
                }

                AttributeCollection typeAttributes = TypeAttributes[typeName];
                // Never replaces an existing attribute; returning false tells the caller that the
                // earlier one was kept.
                if (!typeAttributes.AttributeCollectionDictionary.ContainsKey(typeAttribute.AttributeName))
                {
                    typeAttributes.AttributeCollectionDictionary.Add(typeAttribute.AttributeName, typeAttribute);
                    return true;
                }
                return false;
            }
        }

        public void AddTypeAttributes(string typeName, AttributeCollection attributes)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(typeName))
                {
                    AddType(typeName, attributes.BaseTypeName);
                }

                // Unlike AddTypeAttribute, a name that is already present makes Dictionary.Add
                // throw, so callers must pass only attributes not yet registered for the type. The
                // objects are added as given, not cloned.
                foreach (var attributeKvp in attributes.AttributeCollectionDictionary)
                {
                    TypeAttributes[typeName].AttributeCollectionDictionary.Add(attributeKvp.Key, attributeKvp.Value);
                }
            }
        }


        public bool RemoveTypeAttribute(string typeName, string attributeName)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(typeName))
                {
                    return false;
                }

                // The "Type" attribute cannot be removed; GetWeight also gives it a fixed weight
                // and ChangeWeight refuses it.
                if (attributeName.Equals("Type"))
                {
                    return false;
                }

                if (TypeAttributes[typeName].AttributeCollectionDictionary.ContainsKey(attributeName))
                {
                    TypeAttributes[typeName].AttributeCollectionDictionary.Remove(attributeName);
                    return true;
                }
                return false;
            }
        }

        public bool HasAttribute(string type, string attributeName)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(type))
                {
                    return false;
                }

                if (TypeAttributes[type].AttributeCollectionDictionary.ContainsKey(attributeName))
                {
                    return true;
                }
                return false;
            }
        }

        public TypeAttribute GetAttribute(string type, string attributeName)
        {
            lock (mLock)
            {
                if (!TypeAttributes.ContainsKey(type))
                {
                    return null;
                }

                AttributeCollection attributes = TypeAttributes[type];

                if (!attributes.AttributeCollectionDictionary.ContainsKey(attributeName))
                {
                    return null;
                }

                return attributes.AttributeCollectionDictionary[attributeName];
            }
        }

        public int GetWeight(string typeName, string attributeName)
        {
            lock (mLock)
            {
                // "Type" always weighs TYPE_WEIGHT, 100000, whatever its stored Weight, even for
                // an unregistered type.
                if (attributeName.Equals("Type"))
                {
                    return TYPE_WEIGHT;
                }

                if (!TypeAttributes.ContainsKey(typeName))
                {
                    return DEFAULT_WEIGHT;
                }

                AttributeCollection attributes = TypeAttributes[typeName];

                if (!attributes.AttributeCollectionDictionary.ContainsKey(attributeName))
                {
                    return DEFAULT_WEIGHT;
                }

                TypeAttribute attribute = attributes.AttributeCollectionDictionary[attributeName];

                return attribute.Weight;
            }
        }

        /// <summary>
        /// Edits the stored file text rather than any loaded dictionary: it parses the JSON, sets
        /// adapterId under the AdapterChecksums object and writes the whole document back. When
        /// that property is absent, nothing is written. It takes no lock and does not update
        /// dictionaries already loaded.
        /// </summary>
        public static void SaveAdapterChecksum(IProjectXrayContentBridgeService service, string tadFileName, string adapterId, string checksum)
        {
            bool changed = false;
            JObject jsonTad = null;
            string tadContent = service.GetContent(tadFileName);
            jsonTad = JObject.Parse(tadContent);
            if (jsonTad != null)
            {
                var checksums = jsonTad["AdapterChecksums"];
                if (checksums != null)
                {
                    checksums[adapterId] = checksum;
                    changed = true;
                }
            }

            if (changed)
            {
                service.SetContent(tadFileName, jsonTad.ToString());
            }
        }

        #region Framework Methods
		
		public static string[] GetDefaultTadFiles()
        {
            var tadFiles = new List<string>();
            // Searches only the top level of the application folder; the extension check ignores
            // case, so "X.XRAYTAD" also matches, and full paths are returned.
            var files = Directory.GetFiles(EnvironmentProperties.ApplicationPath);
            var extension = '.' + FileExtension;
            foreach (var file in files)
            {
                if (extension.Equals(Path.GetExtension(file), StringComparison.InvariantCultureIgnoreCase))
                {
                    tadFiles.Add(file);
                }
            }
            return tadFiles.ToArray();
        }
		
        /// <summary>
        /// Refreshes every non-root ghost against this framework's dictionary. For each parent
        /// ghost it reports the distinct supported type names of children whose refresh returned
        /// true. Holding the dictionary's lock keeps edits out until every ghost is done. Example:
        /// two updated text boxes under one panel give the panel a single entry listing the text
        /// box type once.
        /// </summary>
        public static Dictionary<Ghost, List<string>> UpdateAttributes(IFrameworkServices frameworkServices)
        {
            var tad = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices);
            lock (tad.mLock)
            {
                Dictionary<Ghost, List<string>> updatedAttributes = new Dictionary<Ghost, List<string>>();
                foreach (Ghost ghost in GhostList.GetAllGhosts())
                {
                    if (!GhostList.IsRoot(ghost))
                    {
                        bool updated = ghost.UpdateAttributes(tad);
                        if (updated)
                        {
                            if (!updatedAttributes.ContainsKey(ghost.Parent))
                            {
                                updatedAttributes.Add(ghost.Parent, new List<string>());
                            }

                            if (!updatedAttributes[ghost.Parent].Contains(ghost.SupportedTypeName))
                            {
                                updatedAttributes[ghost.Parent].Add(ghost.SupportedTypeName);
                            }
                        }
                    }
                }

                return updatedAttributes;
            }
        }

        /// <summary>
        /// Returns false for the "Type" attribute and for anything unregistered. Otherwise it sets
        /// Weight on the stored attribute object, which later GetWeight calls return.
        /// </summary>
        public bool ChangeWeight(string typeName, string attributeName, int newWeight)
        {
            lock (mLock)
            {
                string methodName = Utilities.GetMethodName(CLASS_NAME, nameof(ChangeWeight));

                if (!TypeAttributes.ContainsKey(typeName))
                {
                    return false;
                }

                if (attributeName.Equals("Type"))
                {
                    return false;
                }

                AttributeCollection attributes = TypeAttributes[typeName];
                if (!attributes.AttributeCollectionDictionary.ContainsKey(attributeName))
                {
                    return false;
                }

                TypeAttribute attribute = attributes.AttributeCollectionDictionary[attributeName];
                attribute.Weight = newWeight;
                return true;
            }
        }

        /// <summary>
        /// Gets data without any modifications (i.e. don't use registry version if available)
        /// Includes and resolves imported files.
        /// </summary>
        /// <returns>Unmodified TAD</returns>
        public static TypeAttributeDictionary GetUnmodifiedTad(IProjectXrayContentBridgeService service, string imports)
        {
            // The seed carries only the import list, so the result is the merge of those files
            // alone; source is passed as null when their names are resolved through the service.
            TypeAttributeDictionary seed = new TypeAttributeDictionary { 
                Import = imports
            };

            FileDataLoader<TypeAttributeDictionary> dataLoader = new FileDataLoader<TypeAttributeDictionary>(service);
            //Empty set of originals
            return LoadTadWithOriginalArtifacts(service, dataLoader, seed, null, out _, out _);
        }

        /// <summary>
        /// Loads source and then resolves its imports through the overload below.
        /// </summary>
        public static TypeAttributeDictionary LoadTadWithOriginalArtifacts(
            IProjectXrayContentBridgeService service,
            FileDataLoader<TypeAttributeDictionary> dataLoader,
            string source,
            out TypeAttributeDictionary originalWithoutImports,
            out TypeAttributeDictionary[] originalImports)
        {
            TypeAttributeDictionary result = dataLoader.LoadData(source);

            return LoadTadWithOriginalArtifacts(service, dataLoader, result, source, out originalWithoutImports, out originalImports);
        }

        public static TypeAttributeDictionary LoadTadWithOriginalArtifacts(
            IProjectXrayContentBridgeService service,
            FileDataLoader<TypeAttributeDictionary> dataLoader,
            TypeAttributeDictionary result,
            string source,
            out TypeAttributeDictionary originalWithoutImports,
            out TypeAttributeDictionary[] originalImports)
        {
            // The snapshot is taken before any merge, because ApplyLayer inserts this dictionary's
            // collections into each layer by reference.
            originalWithoutImports = new TypeAttributeDictionary(result);
            if (!string.IsNullOrEmpty(result.Import))
            {
                List<TypeAttributeDictionary> originalTads = new List<TypeAttributeDictionary>();
                string resultImports = result.Import;
                string[] layers = resultImports.Split(',');
                // Each layer is loaded with its own imports already resolved, and the originals
                // are listed depth-first. Example: Import "A,B" where A imports C gives
                // originalImports [A, C, B]. Earlier layers override later ones: the primary beats
                // A, and the primary-plus-A result then beats B.
                foreach (var newLayer in layers)
                {
                    // Need to use the whole path so we can provide the service with the ability to request
                    // transformation of the name based on context (i.e. path of primary file)
                    string newFileName = service.GetImportTADFileName(source, newLayer);
                    TypeAttributeDictionary tad = LoadTadWithOriginalArtifacts(service, dataLoader, newFileName, 
                        out TypeAttributeDictionary layerOriginalWithoutImports, out TypeAttributeDictionary[] layerOriginalImports);
                    //Add original sub-imports after this original
                    originalTads.Add(layerOriginalWithoutImports);
                    if(layerOriginalImports.Length > 0)
                    {
                        originalTads.AddRange(layerOriginalImports);
                    }
                    result = result.ApplyLayer(tad);
                }
                // ApplyLayer returns the layer object, whose Import holds that layer's own list,
                // so the primary's list is put back.
                result.Import = resultImports;
                originalImports = originalTads.ToArray();
            }
            else
            {
                originalImports = new TypeAttributeDictionary[0];
            }
            return result;
        } 
        #endregion
    }
}
