namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsEqual CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IIsEqualCompareOperator : ICompareOperator
    {
    }
}
