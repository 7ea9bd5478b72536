namespace Torrovio.Design.CompareOperators
{
    /// <summary>The OnOrBefore CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IOnOrBeforeCompareOperator : ICompareOperator
    {
    }
}
