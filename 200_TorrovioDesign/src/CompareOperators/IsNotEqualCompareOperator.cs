using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNotEqual CompareOperator</summary>
    [Relationship(10)]
    [Service(typeof(IIsNotEqualCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class IsNotEqualCompareOperator : BaseEqualCompareOperator, IIsNotEqualCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.IsNotEqualTo;

        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;
    }
}
