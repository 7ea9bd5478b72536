namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Before CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IBeforeCompareOperator : ICompareOperator
    {
    }
}
