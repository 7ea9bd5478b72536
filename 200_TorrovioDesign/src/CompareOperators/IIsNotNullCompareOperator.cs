namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNotNull CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IIsNotNullCompareOperator : ICompareOperator
    {
    }
}
