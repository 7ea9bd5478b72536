/*
 * Lets callers read the attributes of a type or member as if the attribute dictionary
 * configuration had declared extra attributes on it. Initialize must run before any lookup. It
 * gets the model from the loader and resolves every configured type, attribute and parameter type
 * to a runtime Type. Entries that fail to resolve are logged and dropped, which leaves
 * ValidTypeModels. GetCustomAttributes starts from the reflected attributes, and
 * AddConfiguredAttributes appends instances built from the matching entry, walking up base types
 * while inheritance applies. Attribute instances are created fresh on every lookup, by converting
 * each configured parameter string with a type converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix;
using Torrovio.Core.Models;
using Torrovio.Shared;

namespace Torrovio.Core.TypeManagement
{
    /// <summary>
    ///     This implements a service that applies the attributes present in the attribute dictionary.
    /// </summary>
    [Service(typeof(IAttributeDictionaryService), ServiceType.Singleton)]
    public class AttributeDictionaryService : IAttributeDictionaryService, IStartupInitialization
    {
        private readonly IAttributeDictionaryLoaderService mAttributeDictionaryLoaderService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;
        /// <summary>
        /// The model as loaded; it is read only by ResolveAttributeDictionaryTypes, and lookups use
        /// the resolved copies in ValidTypeModels.
        /// </summary>
        private AttributeDictionaryModel mModel;

        public AttributeDictionaryService(IAttributeDictionaryLoaderService attributeDictionaryLoaderService,
            ITypeResolutionService typeResolutionService, ILogger logger)
        {
            mAttributeDictionaryLoaderService = attributeDictionaryLoaderService;
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
        }

        /// <summary>
        ///     Initialize the Attribute Service from IStartupInitialization.
        /// </summary>
        public void Initialize()
        {
            // Get the attribute model.
            mModel = mAttributeDictionaryLoaderService.GetModel();
            // Fills ValidTypeModels. Until this runs, every lookup throws "Not initialized.".
            ResolveAttributeDictionaryTypes();
        }

        /// <summary>
        ///     Gets the custom attributes of a type including those configured from the attribute dictionary.
        /// </summary>
        /// <param name="type">The type to retrieve the custom attributes for.</param>
        /// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false.</param>
        /// <returns>An array of custom attributes applied to the type.</returns>
        /// <exception cref="ArgumentNullException">type is null.</exception>
        /// <remarks>This will not create attributes when the attribute type does not exist in current app domain.</remarks>
        public object[] GetCustomAttributes(Type type, bool inherit)
        {
            // The local inherit is passed by ref, and AddConfiguredAttributes may rewrite it while
            // it walks base types.
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Get the existing attributes.
            object[] existingAttributes = type.GetCustomAttributes(inherit);

            // Get the dictionary attributes and combine with existing attributes.
            return AddConfiguredAttributes(existingAttributes, type, null, ref inherit);
        }

        /// <summary>
        ///     Gets the custom attributes of a type member including those configured from the attribute dictionary.
        /// </summary>
        /// <param name="member">
        ///     The member declared in the type to retrieve the custom attributes for.  Typically this is a
        ///     <see cref="PropertyInfo" /> or <see cref="FieldInfo" />.  MethodInfo, Method ParameterInfo and return not yet
        ///     supported.
        /// </param>
        /// <param name="type">The type to retrieve the custom attributes for.</param>
        /// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false.</param>
        /// <returns>An array of custom attributes applied to the member.</returns>
        /// <exception cref="ArgumentNullException">member is null.</exception>
        /// <remarks>
        ///     If type is null, member.DeclaringType is used instead.
        ///     This will not create attributes when the attribute type does not exist in current app domain.
        /// </remarks>
        public object[] GetCustomAttributes(MemberInfo member, Type type, bool inherit)
        {
            if (member == null)
                throw new ArgumentNullException(nameof(member));

            // With no type given, the member's declaring type is where the configured member entry
            // is looked up first.
            if (type == null)
                type = member.DeclaringType;

            // Get the existing attributes.
            object[] existingAttributes = member.GetCustomAttributes(inherit);

            // Get the dictionary attributes and combine with existing attributes.
            return AddConfiguredAttributes(existingAttributes, type, member, ref inherit);
        }

        /// <summary>
        ///     Adds the custom attributes for a specified type or member as configured in the attribute dictionary.
        /// </summary>
        /// <param name="existingAttributes">The specified type or member's existing attributes.</param>
        /// <param name="type">The type whose attributes are to be evaluated.</param>
        /// <param name="member">The member declared in the type whose attributes are to be evaluated.  Null to get attributes on the type.</param>
        /// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false.</param>
        /// <returns>An array of custom attributes applied to the type or member.</returns>
        private object[] AddConfiguredAttributes(object[] existingAttributes, Type type, MemberInfo member,
            ref bool inherit)
        {
            // ValidTypeModels is null only before Initialize. An empty list is valid and returns
            // just the reflected attributes.
            if(ValidTypeModels is null)
                throw new ApplicationException("Not initialized.");
            
            // Matches on the resolved Type; if the same type was configured twice, only the first
            // surviving entry is used.
            AttributeDictionaryTypeModel typeModel =
                ValidTypeModels.FirstOrDefault(typeModel => typeModel.Type == type);

            if (typeModel != null)
            {
                List<AttributeDictionaryAttributeModel> dictionaryAttributes = null;
                // A null member means the attributes of the type itself are wanted.
                if (member == null)
                {
                    // Getting attributes on the type.
                    dictionaryAttributes = new List<AttributeDictionaryAttributeModel>(typeModel.Attributes);
                }
                else
                {
                    // Getting attributes on a member inside the type.

                    AttributeDictionaryMemberModel memberModel = typeModel.Members.FirstOrDefault(memberModel => memberModel.Name == member.Name && memberModel.Type == member.MemberType.ToString());
                    // The member entry must match on both name and member kind. The kind is
                    // compared as the MemberTypes name, for example "Property" or "Field". With no
                    // matching entry the list stays null, and inherit becomes true below, so base
                    // types are searched.
                    if (memberModel == null)
                    {
                        // Check if the member or its attributes are inherited.
                        dictionaryAttributes = null;
                    }
                    else
                    {
                        dictionaryAttributes = new List<AttributeDictionaryAttributeModel>(memberModel.Attributes);
                    }
                }

                // A configured attribute whose exact type is already present is not added a second
                // time. For example, if the reflected attributes hold a BrowsableAttribute and the
                // entry lists BrowsableAttribute and DescriptionAttribute, only the
                // DescriptionAttribute is created.
                if (dictionaryAttributes != null)
                {
                    // Remove that type from attributes if it already exists on type.
                    for (int index = dictionaryAttributes.Count - 1; index >= 0; index--)
                    {
                        // The loop walks backwards so that RemoveAt does not shift entries that
                        // have not been checked yet.
                        if (!IsAttributePresent(existingAttributes, dictionaryAttributes[index].Type))
                            continue;

                        dictionaryAttributes.RemoveAt(index);
                    }
                    
                    if (dictionaryAttributes.Count > 0)
                    {
                        // Add attributes configured.
                        List<Attribute> dictionaryAttributeInstances = new List<Attribute>();
                        foreach (AttributeDictionaryAttributeModel attributeModel in dictionaryAttributes)
                        {
                            // If any one attribute cannot be created, this level adds none of
                            // them. The method returns what has been gathered so far and skips the
                            // base-type walk.
                            if (!CreateAttributeInstance(attributeModel, out Attribute instance)) { return existingAttributes; }
                            dictionaryAttributeInstances.Add(instance);
                        }

                        // Reflected attributes come first, then the configured ones in
                        // configuration order.
                        existingAttributes = existingAttributes.Concat(dictionaryAttributeInstances).ToArray();
                    }
                }

                // Once a type entry matches, the caller's inherit flag is replaced. A type-level
                // lookup always stops here, and a member lookup stops when a member entry was
                // found, even if all its attributes were filtered out. Only a missing member entry
                // makes inherit true, even when the caller passed false.
                inherit = dictionaryAttributes == null;
            }

            // The walk stops at object. For example, with class B : A and no entry for B, the
            // lookup checks A and then object.
            if (inherit && type != typeof(object))
            {
                // Check to see if the attribute was declared in inherited class.
                type = type.BaseType;
                // BaseType is null for types with no base class, such as interfaces, which ends
                // the walk.
                if (type != null)
                {
                    // The same member and the accumulated array are passed on, so the base type's
                    // entry is matched by the same name and kind and its attributes are appended
                    // after those already collected.
                    existingAttributes = AddConfiguredAttributes(existingAttributes, type, member, ref inherit);
                }
            }

            return existingAttributes;
        }

        /// <summary>
        ///     Creates an instance of the attribute.
        /// </summary>
        /// <param name="model">The attribute configuration model that describes the attribute.</param>
        /// <param name="instance">The attribute instance created.  This is null if there was an exception when creating.</param>
        /// <returns>True when there were no exceptions creating an instance and logs the exception otherwise.</returns>
        private bool CreateAttributeInstance(AttributeDictionaryAttributeModel model, out System.Attribute instance)
        {
            // On every failure path the out value stays null.
            instance = null;
            // With no configured parameters the array stays null, and Activator.CreateInstance
            // then uses the parameterless constructor.
            object[] constructorParameters = null;
            if (model.Parameters.Count > 0)
            {
                constructorParameters = new object[model.Parameters.Count];
                for (int index = 0; index < constructorParameters.Length; index++)
                {
                    string stringValue = model.Parameters[index].Value;
                    object instanceValue = null;
                    // A null or empty value passes null in that argument position without any
                    // conversion.
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        try
                        {
                            // The converter comes from the parameter Type resolved during
                            // Initialize.
                            TypeConverter converter
                                = Descriptor.GetConverter(model.Parameters[index].Type);
                            instanceValue = converter.ConvertFromString(stringValue);
                        }
                        catch (Exception exception)
                        {
                            mLogger.LogError<AttributeDictionaryService>(SharedLoggerConsts.CONFIGURATION, exception, $"Failed to convert parameter value '{stringValue}' to '{model.Parameters[index].Type}' type");
                            // A single conversion failure abandons the whole attribute, and
                            // through the caller every configured attribute at this level.
                            return false;
                        }
                    }

                    constructorParameters[index] = instanceValue;
                }
            }

            try
            {
                // The runtime picks the constructor by matching the converted argument values. A
                // type that is not an Attribute fails the cast and is logged like a constructor
                // failure.
                instance = (Attribute)Activator.CreateInstance(model.Type, constructorParameters);
                return true;
            }
            catch (Exception exception)
            {

                mLogger.LogError<AttributeDictionaryService>(SharedLoggerConsts.CONFIGURATION, exception, $"Failed to create an instance of '" + model.Type.Name + "' attribute type");
            }
            return false;
        }

        /// <summary>
        ///     Resolves all types in the configuration model.
        /// </summary>
        private void ResolveAttributeDictionaryTypes()
        {
            // The list is created before any early return, so even an empty configuration counts
            // as initialized.
            ValidTypeModels = new List<AttributeDictionaryTypeModel>();
            if (mModel.Types == null || mModel.Types.Count == 0) return;

            // Loop through each configured type.
            foreach (AttributeDictionaryTypeModel typeModel in mModel.Types)
            {
                // Try to resolve the type.
                Type type = ResolveType(typeModel.TypeName, typeModel.AssemblyName);
                // An unresolvable type is logged and skipped; the other entries are still
                // processed.
                if (type == null)
                {
                    mLogger.LogError<AttributeDictionaryService>(SharedLoggerConsts.CONFIGURATION, "Invalid Type '" + typeModel.TypeName + "' found in Attribute Dictionary.");
                    continue;
                }

                // Resolve attributes.
                bool success = true;
                List<AttributeDictionaryAttributeModel> attributes = new List<AttributeDictionaryAttributeModel>();
                if (typeModel.Attributes != null)
                {
                    foreach (AttributeDictionaryAttributeModel attributeModel in typeModel.Attributes)
                    {
                        // One unresolvable attribute drops the whole type entry, including all of
                        // its members.
                        if (!ResolveAttributeDictionaryAttribute(attributeModel, out AttributeDictionaryAttributeModel attribute))
                        {
                            success = false; 
                            break;
                        }
                        attributes.Add(attribute);
                    }
                }

                if (!success) continue;

                // Resolve members.
                success = true;
                List<AttributeDictionaryMemberModel> members = new List<AttributeDictionaryMemberModel>();
                if(typeModel.Members != null)
                {
                    foreach (AttributeDictionaryMemberModel memberModel in typeModel.Members)
                    {
                        // One member with an unresolvable attribute also drops the whole type
                        // entry.
                        if (!ResolveAttributeDictionaryMember(memberModel, out AttributeDictionaryMemberModel member))
                        {
                            success = false; 
                            break;
                        }
                        members.Add(member);
                    }
                }

                if (!success) continue;

                // Builds a new resolved entry instead of changing the loaded model. Attributes and
                // Members are always non-null lists here, which AddConfiguredAttributes relies on
                // when it reads them without null checks.
                ValidTypeModels.Add(new AttributeDictionaryTypeModel
                {
                    TypeName = typeModel.TypeName,
                    AssemblyName = typeModel.AssemblyName,
                    Type = type,
                    Attributes = attributes,
                    Members = members,
                });
            }
        }

        /// <summary>
        ///     Resolves an attribute dictionary member and its attributes.
        /// </summary>
        /// <param name="model">The attribute dictionary member configuration compare.</param>
        /// <param name="resolvedModel">The resolved attribute dictionary member configuration model.</param>
        /// <returns>True when resolved.  False otherwise and logs the error.</returns>
        private bool ResolveAttributeDictionaryMember(AttributeDictionaryMemberModel model, out AttributeDictionaryMemberModel resolvedModel)
        {
            // Resolve attributes.
            resolvedModel = null;
            List<AttributeDictionaryAttributeModel> attributes = new List<AttributeDictionaryAttributeModel>();
            if (model.Attributes != null)
            {
                foreach (AttributeDictionaryAttributeModel attributeModel in model.Attributes)
                {
                    if (!ResolveAttributeDictionaryAttribute(attributeModel, out AttributeDictionaryAttributeModel attribute))
                    {
                        return false;
                    }
                    attributes.Add(attribute);
                }
            }

            // Name and Type, the member-kind string, are copied unchanged; they are not checked
            // against the members the resolved type really has.
            resolvedModel = new AttributeDictionaryMemberModel
            {
                Name =  model.Name,
                Type = model.Type,
                Attributes = attributes
            };

            return true;
        }

        /// <summary>
        /// Resolves an attribute dictionary attribute and its parameters.
        /// </summary>
        /// <param name="model">The attribute to resolve.</param>
        /// <param name="resolvedModel">The resolved attribute model.</param>
        /// <returns>True when resolved.  False otherwise and logs the error.</returns>
        private bool ResolveAttributeDictionaryAttribute(AttributeDictionaryAttributeModel model, out AttributeDictionaryAttributeModel resolvedModel)
        {
            resolvedModel = null;
            // Attribute types resolve through the same rules as configured types,
            // assembly-qualified or by searching.
            Type type = ResolveType(model.TypeName, model.AssemblyName);
            if (type == null)
            {
                mLogger.LogError<AttributeDictionaryService>(SharedLoggerConsts.CONFIGURATION, "Invalid Attribute '" + model.TypeName + "' found in Attribute Dictionary.");
                return false;
            }

            // Resolve parameters.
            List<AttributeDictionaryParamModel> parameters = new List<AttributeDictionaryParamModel>();
            if (model.Parameters != null)
            {
                foreach (AttributeDictionaryParamModel parameterModel in model.Parameters)
                {
                    // Parameter types are resolved here so that CreateAttributeInstance can pick a
                    // converter for each value at lookup time.
                    Type parameterType = ResolveType(parameterModel.TypeName, parameterModel.AssemblyName);
                    if (parameterType == null)
                    {
                        mLogger.LogError<AttributeDictionaryService>(SharedLoggerConsts.CONFIGURATION, $"Invalid Parameter '{parameterModel.TypeName}' for Attribute '{model.TypeName}' found in Attribute Dictionary." );
                        return false;
                    }

                    // The string value is kept unconverted; conversion happens again on each
                    // lookup in CreateAttributeInstance.
                    parameters.Add(new AttributeDictionaryParamModel
                    {
                        TypeName = parameterModel.TypeName,
                        AssemblyName = parameterModel.AssemblyName,
                        Value = parameterModel.Value,
                        Type = parameterType
                    });
                }
            }

            resolvedModel = new AttributeDictionaryAttributeModel
            {
                TypeName = model.TypeName,
                AssemblyName = model.AssemblyName,
                Parameters = parameters,
                Type = type
            };

            return true;
        }

        /// <summary>
        ///     Resolves the type based on the type name and assembly name.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <param name="assemblyName">The assembly name the type is in.  Null when the type will be found by searching all assemblies already loaded and the current app domain.</param>
        /// <returns>The <see cref="Type" /> of the type name.</returns>
        private Type ResolveType(string typeName, string assemblyName)
        {
            // With no assembly name, the type resolution service searches for the name without
            // throwing and without ignoring case, and returns null when nothing is found.
            if (assemblyName == null) { return mTypeResolutionService.GetType(typeName, false, false); }
            // The assembly lookup does not throw; a missing assembly gives null, and the caller
            // logs that entry as invalid.
            Assembly assembly = mTypeResolutionService.GetAssembly(new AssemblyName(assemblyName), false);
            if (assembly == null) return null;
            // Assembly.GetType returns null when the name is not found in that assembly.
            return assembly.GetType(typeName);
        }

        /// <summary>
        ///     Checks if attribute of specified type already exists.
        /// </summary>
        /// <param name="attributes">The list of attributes to check.</param>
        /// <param name="attributeType">The attribute type to find.</param>
        /// <returns>True if attribute of specified type exists in the list of attributes.  False otherwise.</returns>
        private static bool IsAttributePresent(object[] attributes, Type attributeType)
        {
            // The comparison is on exact runtime type, so an attribute derived from attributeType
            // does not count as present.
            if (attributes.Length == 0) return false;
            foreach (object attribute in attributes)
            {
                if (attribute.GetType() == attributeType) return true;
            }

            return false;
        }

        /// <summary>
        /// Null until Initialize runs, and then holds only the entries that resolved completely.
        /// </summary>
        protected internal List<AttributeDictionaryTypeModel> ValidTypeModels { get; private set; }
    }
}
