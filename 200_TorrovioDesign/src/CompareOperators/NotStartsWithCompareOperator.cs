/*
 * String operator with Id DoesNotStartWith. It performs the positive StartsWith test and sets
 * IsInverseComparison, so the base negates the result and emits StartsWith compared with false.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotStartsWith CompareOperator</summary>
    [Relationship(30)]
    [Service(typeof(INotStartsWithCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class NotStartsWithCompareOperator : BaseStringCompareOperator, INotStartsWithCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.DoesNotStartWith;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "StartsWith";
            }
        }

        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // Returns the un-negated result: "hello" and "he" give true, which the base negates to
            // false. StartsWith(string) uses the current culture.
            return actualValue.StartsWith(expectedValue);
        }
    }
}
