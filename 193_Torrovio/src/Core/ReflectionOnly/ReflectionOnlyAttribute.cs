/*
 * Wraps one CustomAttributeData so callers can read an attribute's type name, positional
 * constructor arguments and named arguments without instantiating the attribute.
 */
using System;
using System.Reflection;

namespace Torrovio.Core.ReflectionOnly
{
    using System.Diagnostics;

    [DebuggerDisplay("{AttributeTypeName}")]
    public class ReflectionOnlyAttribute : IReflectionOnlyAttribute
    {
        private readonly CustomAttributeData mAttributeData;

        public ReflectionOnlyAttribute(CustomAttributeData attributeData)
        {
            mAttributeData = attributeData ?? throw new ArgumentNullException(nameof(attributeData));
        }

        public string AttributeTypeName => mAttributeData.Constructor.DeclaringType.FullName;

        public object GetConstructorParamValue(int position)
        {
            if (position < 0)
            {
                throw new ArgumentException($"{position} cannot be negative.", nameof(position));
            }

            // Valid positions run from 0 to ArgumentCount - 1, so with two arguments, position 2
            // fails here.
            if (position > (mAttributeData.ConstructorArguments.Count - 1))
            {
                throw new ArgumentException($"Constructor does not have an argument at position: {position}", nameof(position));
            }

            return mAttributeData.ConstructorArguments[position].Value;
        }

        public int ArgumentCount => mAttributeData.ConstructorArguments.Count;

        public object GetNamedArgumentValue(string name)
        {
            foreach (var argument in mAttributeData.NamedArguments)
            {
                // Requires an exact, case-sensitive match on the member name, and the first match
                // wins.
                if (argument.MemberName == name)
                {
                    return argument.TypedValue.Value;
                }
            }

            // Null also comes back for a named argument explicitly set to null, so the two cases
            // cannot be told apart.
            return null;
        }
    }
}
