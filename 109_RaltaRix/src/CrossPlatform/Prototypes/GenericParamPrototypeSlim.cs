/*
 * Records one generic argument of a type for serialization: its name, the index given by the
 * caller, its built-in type name and whether its fundamental type is complex. Because the index
 * comes from the caller rather than from reflection, concrete type arguments get positions too.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Utils.Extensions;
using Newtonsoft.Json;
using RaltaRix.TypeManagement;

namespace RaltaRix.CrossPlatform.Prototypes
{
    [Serializable]
    [DebuggerDisplay("{GetType()} - {Name} - {Position}")]
    public class GenericParamPrototypeSlim
    {
        #region Properties


        public string Name { get; set; }

        [JsonProperty("Index")]
        public int Position { get; set; }

        [JsonProperty("Type")]
        public string TypeName { get; set; }

        /// <summary>
        /// DefaultValue marks false as the default value of the Complex flag.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("Complex")]
        public bool IsComplex { get; set; }

        #endregion

        #region Ctors

        public GenericParamPrototypeSlim()
        { }

        public GenericParamPrototypeSlim(Type paramType, int index)
        {
            if (paramType == null)
                throw new ArgumentNullException("paramType");

            this.Name = paramType.Name;
            this.Position = index;
            this.TypeName = BuiltinTypeHelper.GetBuiltinTypeName(paramType);
            // GetFundamentalType(false) is resolved first, and IsComplex is tested on that result,
            // not on paramType itself.
            this.IsComplex = (paramType.GetFundamentalType(false).IsComplex());
        }
        #endregion
    }   // class GenericParamPrototypeSlim
}   // namespace RaltaRix.CrossPlatform.Prototypes
