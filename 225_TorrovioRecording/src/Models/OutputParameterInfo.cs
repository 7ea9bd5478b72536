/*
 * Holds an immutable description of one automation output parameter, bound to an exit point id;
 * Alias is the only settable member.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Recording.Models
{
    public class OutputParameterInfo 
        : IOutputTypeInfo
    {
        public OutputParameterInfo(ComponentIdentity exitPointId, string name, string alias,
            Type type)
        {
            // Null, empty or whitespace names and aliases throw ArgumentNullException, as does a
            // null type; exitPointId is taken without a check.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrWhiteSpace(alias)) throw new ArgumentNullException(nameof(alias));
            if (type == null) throw new ArgumentNullException(nameof(type));

            ExitPointId = exitPointId;
            Name = name;
            Alias = alias;
            Type = type;
        }

        public ComponentIdentity ExitPointId { get; }

        public string Name { get; }

        public string Alias { get; set; }

        public Type Type { get; }
    }
}
