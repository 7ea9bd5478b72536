namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotEndsWith CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface INotEndsWithCompareOperator : ICompareOperator
    {
    }
}
