namespace Torrovio.Design.CompareOperators
{
    /// <summary>The After CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IAfterCompareOperator : ICompareOperator
    {
    }
}
