namespace Torrovio.Design.CompareOperators
{
    /// <summary>The NotStartsWith CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface INotStartsWithCompareOperator : ICompareOperator
    {
    }
}
