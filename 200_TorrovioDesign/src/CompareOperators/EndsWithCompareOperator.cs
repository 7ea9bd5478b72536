/*
 * String operator that passes when the actual text ends with the expected text; generated code
 * calls EndsWith. EndsWith(string) without a comparison argument uses the current culture, and an
 * empty expected string always matches.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The EndsWith CompareOperator</summary>
    [Relationship(40)]
    [Service(typeof(IEndsWithCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class EndsWithCompareOperator : BaseStringCompareOperator, IEndsWithCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.EndsWith;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "EndsWith";
            }
        }

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // Both arguments arrive non-null, because the base filters out nulls and non-strings.
            return actualValue.EndsWith(expectedValue);
        }
    }
}
