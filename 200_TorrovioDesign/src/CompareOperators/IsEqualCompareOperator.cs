/*
 * Equality operator that treats null and an empty string as equal and otherwise defers to the base
 * equality comparison.
 */
using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsEqual CompareOperator</summary>
    [Relationship(0)]
    [Service(typeof(IIsEqualCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class IsEqualCompareOperator : BaseEqualCompareOperator, IIsEqualCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.IsEqualTo;

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            // Null on one side matches only null or empty text on the other: null against "" is
            // true, and null against "a" is false.
            if (actualValue == null && expectedValue is string expectedString)
            {
                return string.IsNullOrEmpty(expectedString);
            }

            if (expectedValue == null && actualValue is string actualString)
            {
                return string.IsNullOrEmpty(actualString);
            }

            // Null against a non-string, and every other pair, goes to the base.
            return base.Compare(actualValue, expectedValue);
        }
    }
}
