/*
 * Holds an immutable description of one automation input parameter, tied to an entry point id;
 * after construction only Alias can change.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Recording.Models
{
    public class InputParameterInfo
    {
        public InputParameterInfo(ComponentIdentity entryPointId, string name, string alias,
            Type type)
        {
            // Null, empty and whitespace-only names or aliases all throw ArgumentNullException, as
            // does a null type; entryPointId is not checked.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrWhiteSpace(alias)) throw new ArgumentNullException(nameof(alias));
            if (type == null) throw new ArgumentNullException(nameof(type));

            EntryPointId = entryPointId;
            Name = name;
            Alias = alias;
            Type = type;
        }

        public ComponentIdentity EntryPointId { get; }

        public string Name { get; }

        public string Alias { get; set; }

        public Type Type { get; }
    }
}
