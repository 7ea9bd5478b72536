/*
 * Records one generic type argument for serialization. It stores the argument's name, its position
 * among the generic parameters, and the class, interface or struct types it is constrained to, as
 * two parallel lists of short names and resolvable type names. The ShouldSerialize methods follow
 * the Json.NET convention, so empty constraint lists are left out of the JSON.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.CrossPlatform.Prototypes
{
    [Serializable]
    [DebuggerDisplay("{GetType()} - {Name} - {Position}")]
    public class GenericArgPrototypeSlim
    {
        #region Properties

        public string Name { get; set; }

        [JsonProperty("Index")]
        public int Position { get; set; }

        /// <summary>
        /// ConstraintNames and ConstraintTypeNames are filled in step, so index i in each refers to
        /// the same constraint type.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<string> ConstraintNames { get; set; }

        [JsonProperty("ConstraintTypes")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<string> ConstraintTypeNames { get; set; }

        #endregion

        #region Ctors

        public GenericArgPrototypeSlim()
        {
            this.ConstraintNames = new List<string>();
            this.ConstraintTypeNames = new List<string>();
        }

        public GenericArgPrototypeSlim(Type paramType)
        {
            if (paramType == null)
                throw new ArgumentNullException("paramType");

            this.Name = paramType.Name;
            // GenericParameterPosition throws for a type that is not a generic parameter, hence
            // the guard. For a concrete type, Position stays 0, the same value as the first
            // parameter.
            if (paramType.IsGenericParameter)
                this.Position = paramType.GenericParameterPosition;
            this.ConstraintNames = new List<string>();
            this.ConstraintTypeNames = new List<string>();
            if (paramType.IsGenericParameter)
            {
                // Only constraints that are classes, interfaces or structs are recorded; any other
                // constraint type is skipped.
                foreach (Type type in paramType.GetGenericParameterConstraints())
                {
                    if (type.IsClass || type.IsInterface || type.IsStruct())
                    {
                        this.ConstraintNames.Add(type.Name);
                        this.ConstraintTypeNames.Add(type.GetTypeResolutionFriendlyName());
                    }
                }
            }
        }
        #endregion

        #region SerializationHelpers

        /// <summary>
        /// Both lists are always created by the constructors, but a caller or deserializer can set
        /// them to null, so null is treated the same as empty.
        /// </summary>
        public bool ShouldSerializeConstraintNames()
        {
            if (this.ConstraintNames == null)
                return false;
            return (this.ConstraintNames.Count > 0);
        }

        public bool ShouldSerializeConstraintTypeNames()
        {
            if (this.ConstraintTypeNames == null)
                return false;
            return (this.ConstraintTypeNames.Count > 0);
        }
        #endregion
    }   // class GenericArgPrototypeSlim

}   // namespace RaltaRix.CrossPlatform.Prototypes
