/*
 * String operator with Id DoesNotContain. It performs the positive Contains test and sets
 * IsInverseComparison, so the base negates the result and emits Contains compared with false.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotContains CompareOperator</summary>
    [Relationship(70)]
    [Service(typeof(INotContainsCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class NotContainsCompareOperator : BaseStringCompareOperator, INotContainsCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.DoesNotContain;

        /// <inheritdoc />
        protected override string CodeExpressionMethod
        {
            get
            {
                return "Contains";
            }
        }

        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;

        /// <inheritdoc />
        protected override bool PerformStringCompare(string actualValue, string expectedValue)
        {
            // Returns the un-negated result: "hello" and "ell" give true here, which the base
            // turns into false. An empty expected string makes this operator always fail.
            return actualValue.Contains(expectedValue);
        }
    }
}
