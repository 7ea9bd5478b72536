/*
 * String operator that passes when the actual text begins with the expected text; generated code
 * calls StartsWith. StartsWith(string) without a comparison argument uses the current culture, and
 * an empty expected string always matches.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The StartsWith CompareOperator</summary>
    [Relationship(20)]
    [Service(typeof(IStartsWithCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class StartsWithCompareOperator : BaseStringCompareOperator, IStartsWithCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.StartsWith;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "StartsWith";
            }
        }

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // Both arguments arrive non-null, because the base filters out nulls and non-strings.
            return actualValue.StartsWith(expectedValue);
        }
    }
}
