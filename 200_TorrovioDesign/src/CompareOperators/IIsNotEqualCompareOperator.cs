namespace Torrovio.Design.CompareOperators
{
    /// <summary>The IsNotEqual CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IIsNotEqualCompareOperator : ICompareOperator
    {
    }
}
