namespace Torrovio.Design.CompareOperators
{
    /// <summary>The LowerThanOrEquals CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface ILowerThanOrEqualsCompareOperator : ICompareOperator
    {
    }
}
