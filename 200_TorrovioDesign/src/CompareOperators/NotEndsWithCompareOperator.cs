/*
 * String operator with Id DoesNotEndWith. It performs the positive EndsWith test and sets
 * IsInverseComparison, so the base negates the result and emits EndsWith compared with false.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotEndsWith CompareOperator</summary>
    [Relationship(50)]
    [Service(typeof(INotEndsWithCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class NotEndsWithCompareOperator : BaseStringCompareOperator, INotEndsWithCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.DoesNotEndWith;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "EndsWith";
            }
        }

        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // Returns the un-negated result: "hello" and "lo" give true, which the base negates to
            // false. EndsWith(string) uses the current culture.
            return actualValue.EndsWith(expectedValue);
        }
    }
}
