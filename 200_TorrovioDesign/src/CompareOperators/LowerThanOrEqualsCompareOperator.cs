/*
 * Numeric operator with Id LessThanOrEquals. It passes when the actual value is at most the
 * expected one after decimal conversion in the base, and it emits "<=".
 */
using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The LowerThanOrEquals CompareOperator</summary>
    [Relationship(140)]
    [Service(typeof(ILowerThanOrEqualsCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class LowerThanOrEqualsCompareOperator : BaseNumericCompareOperator, ILowerThanOrEqualsCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.LessThanOrEquals;

        /// <inheritdoc />
        protected override string CodeExpressionOperator
        {
            get
            {
                return "<=";
            }
        }

        /// <inheritdoc />
        protected override bool PerformDecimalCompare(decimal actualValue, decimal expectedValue)
        {
            // Equality passes here: 4 against 4 gives true, and 4.1 against 4 gives false.
            return actualValue <= expectedValue;
        }
    }
}
