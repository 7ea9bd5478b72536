/*
 * Pairs a reference name with whether it is implicit. Both values are set only by the constructor,
 * which rejects null or empty names with ArgumentNullException.
 */
namespace Torrovio.Core.Models
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Name}")]
    public class ReferenceInformation
    {
        public ReferenceInformation(string name, bool isImplicit)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
            IsImplicit = isImplicit;
        }

        public string Name { get; private set; }
        public bool IsImplicit { get; private set; }
    }
}
