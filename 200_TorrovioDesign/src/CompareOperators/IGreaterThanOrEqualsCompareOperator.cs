namespace Torrovio.Design.CompareOperators
{
    /// <summary>The GreaterThanOrEquals CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IGreaterThanOrEqualsCompareOperator : ICompareOperator
    {
    }
}
