/*
 * Implements the "after" date test: the base class unwraps both values as DateTime, and this class
 * passes only when the actual date is strictly later, emitting ">" in generated code.
 */
using Torrovio.Testing;
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
#nullable enable

namespace Torrovio.Design.CompareOperators
{    [Relationship(210), Torrovio.RaltaRix.Service(typeof(IAfterCompareOperator), ServiceType.Infrastructure, SupportedContainers.All)]
    public class AfterCompareOperator : BaseDateTimeCompareOperator, IAfterCompareOperator
    {
        /// <summary>
        /// Equal instants return false, so a date equal to the expected one is not after it.
        /// </summary>
        protected override bool PerformDateTimeCompare(DateTime actualValue, DateTime expectedValue) => actualValue > expectedValue;

        public override CompareOperator Id { get; } = CompareOperator.After;

        protected override string CodeExpressionOperator { get; } = ">";
    }
}
