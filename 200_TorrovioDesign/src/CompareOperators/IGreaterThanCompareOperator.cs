namespace Torrovio.Design.CompareOperators
{
    /// <summary>The GreaterThan CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IGreaterThanCompareOperator : ICompareOperator
    {
    }
}
