/*
 * Numeric operator that passes when the actual value is at least the expected one after decimal
 * conversion in the base; it emits ">=".
 */
using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The GreaterThanOrEquals CompareOperator</summary>
    [Relationship(120)]
    [Service(typeof(IGreaterThanOrEqualsCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class GreaterThanOrEqualsCompareOperator : BaseNumericCompareOperator, IGreaterThanOrEqualsCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.GreaterThanOrEquals;

        /// <inheritdoc />
        protected override string CodeExpressionOperator
        {
            get
            {
                return ">=";
            }
        }

        /// <inheritdoc />
        protected override bool PerformDecimalCompare(decimal actualValue, decimal expectedValue)
        {
            // Unlike GreaterThan, equality passes: 5 against 5 gives true. 3 against 4.5 compares
            // 3m with 4.5m and gives false.
            return actualValue >= expectedValue;
        }
    }
}
