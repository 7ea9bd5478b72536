namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Contains CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IContainsCompareOperator : ICompareOperator
    {
    }
}
