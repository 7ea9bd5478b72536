/*
 * Holds an immutable description of an automation variable; unlike parameters, it has no separate
 * alias.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Recording.Models
{
    public class VariableInfo 
        : IOutputTypeInfo
    {
        public VariableInfo(ComponentIdentity variableId, string name, Type type)
        {
            // Whitespace-only names are rejected like null ones; variableId is not checked.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));
            if (type == null) throw new ArgumentNullException(nameof(type));

            VariableId = variableId;
            Name = name;
            Type = type;
        }

        public ComponentIdentity VariableId { get; }
        public string Name { get; }

        /// <summary>
        /// Alias mirrors Name so that variables fit IOutputTypeInfo alongside output parameters,
        /// which do have an alias.
        /// </summary>
        public string Alias => Name;

        public Type Type { get; }
    }
}
