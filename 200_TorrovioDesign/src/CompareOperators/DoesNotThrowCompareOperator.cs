/*
 * Exception operator, the inverse of Throw. It passes when no exception occurred, or when the
 * exception's type differs from the expected one as resolved by the base class's GetExceptionType.
 * The type resolution service is only handed on to the base.
 */
using Torrovio.Testing;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The DoesNotThrow CompareOperator</summary>
    [Relationship(340)]
    [Service(typeof(IDoesNotThrowCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class DoesNotThrowCompareOperator : BaseExceptionCompareOperator, IDoesNotThrowCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.DoesNotThrow;
        
        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;

        /// <summary>Initializes a new instance of the DoesNotThrowCompareOperator class</summary>
        /// <param name="typeResolutionService"></param>
        public DoesNotThrowCompareOperator(ITypeResolutionService typeResolutionService) : base(typeResolutionService)
        {
        }

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            // A null actual value means nothing was thrown, which passes regardless of the
            // expected value.
            if (actualValue == null)
            {
                return true;
            }

            // An exception with no expected type to compare against fails.
            if (expectedValue == null)
            {
                return false;
            }

            return GetExceptionType(actualValue) != GetExceptionType(expectedValue);
        }
    }
}
