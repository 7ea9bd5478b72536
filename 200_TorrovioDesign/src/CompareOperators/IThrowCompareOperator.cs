namespace Torrovio.Design.CompareOperators
{
    /// <summary>The Throw CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IThrowCompareOperator : ICompareOperator
    {
    }
}
