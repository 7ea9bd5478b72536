/*
 * Numeric operator that passes when the actual value exceeds the expected one after the base
 * converts both to decimal; it emits ">" in generated code.
 */
using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The GreaterThan CompareOperator</summary>
    [Relationship(110)]
    [Service(typeof(IGreaterThanCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class GreaterThanCompareOperator : BaseNumericCompareOperator, IGreaterThanCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.GreaterThan;

        /// <inheritdoc />
        protected override string CodeExpressionOperator
        {
            get
            {
                return ">";
            }
        }

        /// <inheritdoc />
        protected override bool PerformDecimalCompare(decimal actualValue, decimal expectedValue)
        {
            // Equal values fail: 5 against 5 gives false, and 6 against 5 gives true.
            return actualValue > expectedValue;
        }
    }
}
