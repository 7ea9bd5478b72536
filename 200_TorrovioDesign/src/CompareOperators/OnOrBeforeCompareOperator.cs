/*
 * Date operator that passes when the actual value is the same instant as, or earlier than, the
 * expected one, and emits "<=". It differs from Before only in accepting equal values.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The OnOrBefore CompareOperator</summary>
    [Relationship(240)]
    [Service(typeof(IOnOrBeforeCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class OnOrBeforeCompareOperator : BaseDateTimeCompareOperator, IOnOrBeforeCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.OnOrBefore;

        /// <inheritdoc />
        protected override string CodeExpressionOperator { get; } = "<=";

        /// <inheritdoc />
        protected override bool PerformDateTimeCompare(DateTime actualValue, DateTime expectedValue)
        {
            // DateTime comparison uses ticks only and ignores Kind.
            return actualValue <= expectedValue;
        }
    }
}
