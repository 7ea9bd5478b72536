using Torrovio.Testing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNull CompareOperator</summary>
    [Relationship(320)]
    [Service(typeof(IIsNullCompareOperator), ServiceType.Singleton, SupportedContainers.RunTime | SupportedContainers.Studio)]
    public class IsNullCompareOperator : BaseIsNullCompareOperator, IIsNullCompareOperator
    {
        /// <inheritdoc />
        public override CompareOperator Id { get; } = CompareOperator.IsNull;
    }
}
