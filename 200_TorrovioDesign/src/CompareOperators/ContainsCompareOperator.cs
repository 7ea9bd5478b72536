/*
 * String operator that passes when the expected text occurs within the actual text; generated code
 * calls Contains. string.Contains(string) is ordinal and case-sensitive, and an empty expected
 * string always matches.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Contains CompareOperator</summary>
    [Relationship(60)]
    [Service(typeof(IContainsCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class ContainsCompareOperator : BaseStringCompareOperator, IContainsCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.Contains;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "Contains";
            }
        }

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // The base guarantees both arguments are non-null strings before this call.
            return actualValue.Contains(expectedValue);
        }
    }
}
