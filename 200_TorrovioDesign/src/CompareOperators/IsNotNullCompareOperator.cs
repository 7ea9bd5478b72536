using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNotNull CompareOperator</summary>
    [Relationship(310)]
    [Service(typeof(IIsNotNullCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class IsNotNullCompareOperator : BaseIsNullCompareOperator, IIsNotNullCompareOperator
    { 
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.IsNotNull;

        /// <inheritdoc />
        public override bool IsInverseComparison { get; } = true;
    }
}
