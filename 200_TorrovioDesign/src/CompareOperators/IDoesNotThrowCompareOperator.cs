namespace Torrovio.Design.CompareOperators
{
    /// <summary>The DoesNotThrow CompareOperator, found by the CompareOperatorProvider as an ICompareOperator.</summary>
    public interface IDoesNotThrowCompareOperator : ICompareOperator
    {
    }
}
