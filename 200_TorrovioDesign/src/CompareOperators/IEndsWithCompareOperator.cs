namespace Torrovio.Design.CompareOperators
{
    /// <summary>The EndsWith CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IEndsWithCompareOperator : ICompareOperator
    {
    }
}
