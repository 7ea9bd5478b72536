namespace Torrovio.Design.CompareOperators
{
    /// <summary>The LowerThan CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface ILowerThanCompareOperator : ICompareOperator
    {
    }
}
