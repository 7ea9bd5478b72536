namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotContains CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface INotContainsCompareOperator : ICompareOperator
    {
    }
}
