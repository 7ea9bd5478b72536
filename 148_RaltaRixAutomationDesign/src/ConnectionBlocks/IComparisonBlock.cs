/*
 * A connection block with one data port and separate true and false ports. Its static compare
 * value is read through three out parameters (edited flag, type to edit, value) and written with
 * SetCompareValue.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IComparisonBlock : IConnectionBlock
    {
        IConnectionPort DataPort { get; }
        IConnectionPort TruePort { get; }
        IConnectionPort FalsePort { get; }
        void GetStaticValueInfo(out bool edited, out System.Type typeToEdit, out object value);
        void SetCompareValue(object compareValue);
    }
}
