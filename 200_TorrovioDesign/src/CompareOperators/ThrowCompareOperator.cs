/*
 * Exception operator that passes only when an exception occurred and its type equals the expected
 * one, both as resolved by the base class's GetExceptionType. The type resolution service is only
 * passed on to the base.
 */
using Torrovio.Testing;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Throw CompareOperator</summary>
    [Relationship(330)]
    [Service(typeof(IThrowCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class ThrowCompareOperator : BaseExceptionCompareOperator, IThrowCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.Throw;

        /// <summary>Initializes a new instance of the ThrowCompareOperator class</summary>
        /// <param name="typeResolutionService"></param>
        public ThrowCompareOperator(ITypeResolutionService typeResolutionService) : base(typeResolutionService)
        {
        }

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            // No exception, or no expected type, fails. DoesNotThrow treats a null actual value
            // the opposite way.
            if (actualValue == null)
            {
                return false;
            }

            if (expectedValue == null)
            {
                return false;
            }

            return GetExceptionType(actualValue) == GetExceptionType(expectedValue);
        }
    }
}
