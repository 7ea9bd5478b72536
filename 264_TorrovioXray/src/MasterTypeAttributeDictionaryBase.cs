/*
 * Builds a type attribute dictionary by reflecting over an assembly and writes it to a file.
 * Generate picks the assembly holding mBaseControlType, creates a fresh TypeAttributeDictionary,
 * and calls AddType for that type and every subclass. AddType records the type with its base type
 * name and adds one attribute per usable public property not in the ignore list. It then adds the
 * synthetic attributes the subclass supplies. Save writes the dictionary through a FileDataLoader
 * built on the service passed to Generate, so Generate must run before Save.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using RaltaRix.Services;

using System.IO;
using System.Linq;
using Torrovio.Xray.DataLoaders;

namespace Torrovio.Xray
{
    public abstract class MasterTypeAttributeDictionaryBase
    {
        private const string ClassName = "MasterTypeAttributeDictionaryBase"; 
        
        protected IProjectXrayContentBridgeService mContentBridgeService;
        protected TypeAttributeDictionary mMasterTypeAttributeDictionary;

        // The name of the default file that the TAD will be written to. 
        protected string mBaseFileName;

        // The list of propery names that will be ignored when building the mMasterTypeAttributeDictionary.
        protected List<string> mPropertiesToIgnore;

        // Base Control Type to gather properties from
        protected Type mBaseControlType;

        /// <summary>
        /// Subclass hook called once per added type; a null result adds no synthetic attributes.
        /// </summary>
        protected abstract List<SyntheticTypeAttribute> AddSyntheticsForControlType(Type controlType);

        protected MasterTypeAttributeDictionaryBase(string fileName, string[] propertiesToIgnore, Type baseControlType)
        {
            mBaseFileName = fileName;

            // A null ignore list becomes an empty one so AddType can call Contains without a
            // check.
            if (propertiesToIgnore != null)
            {
                mPropertiesToIgnore = new List<string>(propertiesToIgnore);
            }
            else
            {
                mPropertiesToIgnore = new List<string>();
            }

            mBaseControlType = baseControlType;
        }

        /// <summary>
        /// These counters are never reset, so repeated Generate calls keep adding to them.
        /// </summary>
        protected int TypesAdded { get; set; }
        protected int PropertiesAdded { get; set; }
        /// <summary>
        /// Null until GetFileName fills it; setting it first overrides the default path.
        /// </summary>
        protected string FileName { get; set; }

        protected bool Generate(IProjectXrayContentBridgeService service)
        {
            string methodName = ClassName + ".Generate";
            Console.WriteLine(methodName + ": Starting master TAD build...");

            Assembly baseControlAssembly = Assembly.GetAssembly(mBaseControlType);

            return Generate(service, baseControlAssembly, mBaseControlType);
        }

        protected bool Generate(IProjectXrayContentBridgeService service, Assembly assembly, Type baseType)
        {
            string methodName = ClassName + ".Generate";
            if (assembly == null)
            {
                Console.WriteLine($"{methodName}: Unable to load assembly containing type {mBaseControlType.Name}");
                return false;
            }
            // Each run starts a new dictionary, dropping anything from an earlier Generate.
            mMasterTypeAttributeDictionary = new TypeAttributeDictionary();
            mContentBridgeService = service;
            Type[] types = assembly.GetTypes();

            foreach (Type type in types)
            {
                // A null baseType adds every type in the assembly; otherwise only baseType itself
                // and types derived from it are added.
                if (baseType == null || IsSameOrSubclass(baseType, type))
                {
                    AddType(type);
                    TypesAdded++;
                }
            }

            Console.WriteLine($"{methodName}: Master TAD build complete.  {TypesAdded} types added");
            
            // Returns false only when the assembly is null.
            return true;
        }

        protected void Save()
        {
            var baseTypeLoader = new FileDataLoader<TypeAttributeDictionary>(mContentBridgeService);
            baseTypeLoader.SaveData(mMasterTypeAttributeDictionary, GetFileName());
        }

        protected bool AddType(Type type)
        {
            string methodName = ClassName + ".AddType";

            int typeAttributesAdded = 0, typeAttributesRejected = 0;

            Console.WriteLine($"{methodName}: Processing type {type}");

            string typeName = type.FullName;
            // Types with no base, such as object or interfaces, are registered with an empty base
            // type name.
            string baseTypeName = string.Empty;
            if (type.BaseType != null)
            {
                baseTypeName = type.BaseType.FullName;
            }

            mMasterTypeAttributeDictionary.AddType(typeName, baseTypeName);

            // Add properties
            PropertyInfo[] propertyInfo = type.GetProperties();
            foreach (PropertyInfo property in propertyInfo)
            {
                // Matching is by exact, case-sensitive property name.
                if (mPropertiesToIgnore.Contains(property.Name))
                {
                    continue;
                }

                if (IsUseablePropertyType(property.PropertyType))
                {
                    PropertyTypeAttribute typeAttribute = new PropertyTypeAttribute(property.Name);
                    // A false result from AddTypeAttribute counts as a rejection, the same as an
                    // unusable property type.
                    bool added = mMasterTypeAttributeDictionary.AddTypeAttribute(typeName, baseTypeName, typeAttribute);
                    if (added)
                    {
                        typeAttributesAdded++;
                        PropertiesAdded++;
                    }
                    else
                    {
                        typeAttributesRejected++;
                    }
                }
                else
                {
                    typeAttributesRejected++;
                }
            }
            Console.WriteLine($"{methodName}: {type} - added {typeAttributesAdded} properties and rejected {typeAttributesRejected}");

            // Add synthetic props
            List<SyntheticTypeAttribute> syntheticTypeAttributes = AddSyntheticsForControlType(type);
            if (syntheticTypeAttributes != null)
            {
                // Synthetic attributes are added without being counted, and whether each was
                // accepted is not checked.
                foreach (SyntheticTypeAttribute typeAttribute in syntheticTypeAttributes)
                {
                    mMasterTypeAttributeDictionary.AddTypeAttribute(typeName, baseTypeName, typeAttribute);
                }
            }

            return true;
        }

        protected string GetFileName()
        {
            // Built once and cached: the directory of the assembly holding this code joined with
            // mBaseFileName, e.g. a library in /app/bin with base name tad.json gives
            // /app/bin/tad.json.
            if (FileName == null)
            {
                var xrayLibraryAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                FileName = Path.Combine(Path.GetDirectoryName(xrayLibraryAssembly.Location), mBaseFileName);
            }
            return FileName;
        }

        protected bool IsUseablePropertyType(Type propertyType)
        {
            // Accepts strings, primitives, enums and value types with sequential layout; rejects
            // interfaces, every other class (arrays and collections included) and other structs.
            // Example: int and string pass, List<string> and IDisposable fail.
            if (propertyType.IsInterface)
            {
                return false;
            }

            if (propertyType.IsClass)
            {
                if (propertyType != typeof(string))
                {
                    return false;
                }
            }

            if (propertyType.IsValueType)
            {
                if (!propertyType.IsPrimitive && !propertyType.IsEnum && !propertyType.IsLayoutSequential)
                {
                    return false;
                }
            }

            return true;
        }

        protected bool IsSameOrSubclass(Type potentialBase, Type potentialDescendant)
        {
            // IsSubclassOf is false for the type itself, so equality is checked too; neither test
            // matches on implemented interfaces.
            return potentialDescendant.IsSubclassOf(potentialBase)
                   || potentialDescendant == potentialBase;
        }
    }
}
