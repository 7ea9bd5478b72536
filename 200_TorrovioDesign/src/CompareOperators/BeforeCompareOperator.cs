/*
 * Date operator that passes when the actual value is strictly earlier than the expected one and
 * emits "<" in generated code. The provider lists it, sorted by its Relationship attribute's
 * Order.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Before CompareOperator</summary>
    [Relationship(230)]
    [Service(typeof(IBeforeCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class BeforeCompareOperator : BaseDateTimeCompareOperator, IBeforeCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.Before;

        /// <inheritdoc />
        protected override string CodeExpressionOperator { get; } = "<";

        /// <inheritdoc />
        protected override bool PerformDateTimeCompare(DateTime actualValue, DateTime expectedValue)
        {
            // Equal instants fail; OnOrBefore covers that case.
            return actualValue < expectedValue;
        }
    }
}
