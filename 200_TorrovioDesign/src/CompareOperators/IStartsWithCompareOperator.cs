namespace Torrovio.Design.CompareOperators
{
    /// <summary>The StartsWith CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IStartsWithCompareOperator : ICompareOperator
    {
    }
}
