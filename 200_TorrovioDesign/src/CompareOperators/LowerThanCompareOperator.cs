/*
 * Numeric operator with Id LessThan. It passes when the actual value is strictly below the
 * expected one after decimal conversion in the base, and it emits "<".
 */
using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The LowerThan CompareOperator</summary>
    [Relationship(130)]
    [Service(typeof(ILowerThanCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class LowerThanCompareOperator : BaseNumericCompareOperator, ILowerThanCompareOperator
    {

        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.LessThan;

        /// <inheritdoc />
        protected override string CodeExpressionOperator
        {
            get
            {
                return "<";
            }
        }

        /// <inheritdoc />
        protected override bool PerformDecimalCompare(decimal actualValue, decimal expectedValue)
        {
            // Equal values fail: 4 against 4 gives false, and 3.9 against 4 gives true.
            return actualValue < expectedValue;
        }
    }
}
