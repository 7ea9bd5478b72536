namespace Torrovio.Design.CompareOperators
{
    /// <summary>The OnOrAfter CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IOnOrAfterCompareOperator : ICompareOperator
    {
    }
}
