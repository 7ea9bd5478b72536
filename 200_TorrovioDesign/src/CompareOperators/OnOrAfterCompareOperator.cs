/*
 * Date operator that passes when the actual value is the same instant as, or later than, the
 * expected one, and emits ">=". The provider lists it, sorted by its Relationship attribute's
 * Order.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The OnOrAfter CompareOperator</summary>
    [Relationship(220)]
    [Service(typeof(IOnOrAfterCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class OnOrAfterCompareOperator : BaseDateTimeCompareOperator, IOnOrAfterCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.OnOrAfter;

        /// <inheritdoc />
        protected override string CodeExpressionOperator { get; } = ">=";

        /// <inheritdoc />
        protected override bool PerformDateTimeCompare(DateTime actualValue, DateTime expectedValue)
        {
            // Equal instants pass.
            return actualValue >= expectedValue;
        }
    }
}
