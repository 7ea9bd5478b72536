/*
 * A serializable tree describing types, their members, the attributes on each, and each
 * attribute's parameters, kept as the single internal configuration file AttributeDictionary.
 * Every list starts empty, so a new model can be filled without null checks.
 */
namespace Torrovio.Core.Models
{
    using Torrovio.Shared;
    using System;
    using System.Collections.Generic;

    [Configuration("AttributeDictionary", ConfigurationLocation.Internal, ConfigurationBehavior.SingleFile)]
    public class AttributeDictionaryModel
    {
        public List<AttributeDictionaryTypeModel> Types { get; set; } = new List<AttributeDictionaryTypeModel>();
    }

    public class AttributeDictionaryTypeModel
    {
        /// <summary>
        /// Each type-bearing level keeps both a Type and separate TypeName and AssemblyName
        /// strings. Nothing here ties them together or requires either to be set.
        /// </summary>
        public Type Type { get; set; }
        public string TypeName { get; set; }
        public string AssemblyName { get; set; }
        public List<AttributeDictionaryMemberModel> Members { get; set; } = new List<AttributeDictionaryMemberModel>();
        public List<AttributeDictionaryAttributeModel> Attributes { get; set; } = new List<AttributeDictionaryAttributeModel>();
    }

    public class AttributeDictionaryMemberModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public List<AttributeDictionaryAttributeModel> Attributes { get; set; } = new List<AttributeDictionaryAttributeModel>();
    }

    public class AttributeDictionaryAttributeModel
    {
        public Type Type { get; set; }
        public string TypeName { get; set; }
        public string AssemblyName { get; set; }
        public List<AttributeDictionaryParamModel> Parameters { get; set; } = new List<AttributeDictionaryParamModel>();
    }

    public class AttributeDictionaryParamModel
    {
        public Type Type { get; set; }
        public string TypeName { get; set; }
        public string AssemblyName { get; set; }
        /// <summary>
        /// The parameter value is held as a string whatever the parameter's Type is.
        /// </summary>
        public string Value { get; set; }
    }
}
