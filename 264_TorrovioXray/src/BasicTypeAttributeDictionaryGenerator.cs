/*
 * Builds a TypeAttributeDictionary for an assembly. A static CreateTad makes a throwaway
 * generator, runs the inherited Generate with the service, assembly and base type, and returns the
 * dictionary that run filled. No synthetic attributes are added for any control type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace Torrovio.Xray
{
    public class BasicTypeAttributeDictionaryGenerator : MasterTypeAttributeDictionaryBase
    {
        private BasicTypeAttributeDictionaryGenerator(Type baseControlType) : base(null, null, baseControlType)
        {
        }

        public static TypeAttributeDictionary CreateTad(global::RaltaRix.Services.IProjectXrayContentBridgeService service, Assembly assembly, Type baseType)
        {
            // The generator is always built with a null control type; the caller's base type
            // reaches only Generate.
            BasicTypeAttributeDictionaryGenerator generator = new BasicTypeAttributeDictionaryGenerator(null);
            generator.Generate(service, assembly, baseType);
            return generator.mMasterTypeAttributeDictionary;
        }
        /// <summary>
        /// Same as the three-argument overload with a null base type.
        /// </summary>
        public static TypeAttributeDictionary CreateTad(global::RaltaRix.Services.IProjectXrayContentBridgeService service, Assembly assembly)
        {
            return CreateTad(service, assembly, null);
        }

        /// <summary>
        /// Returning null means no control type ever gets synthetic attributes from this generator.
        /// </summary>
        protected override List<SyntheticTypeAttribute> AddSyntheticsForControlType(Type controlType)
        {
            return null;
        }
    }
}
