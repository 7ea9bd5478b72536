namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNull CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IIsNullCompareOperator : ICompareOperator
    {
    }
}
