/*
 * Query-side types: the comparison operators offered in queries, each with display text, and the
 * contract for a query method's editable query string, extra usings and parameters.
 */
namespace Torrovio.RaltaRix.Query
{
    public enum CompareOperator
    {
        /// <summary>
        /// Unknown is 0, so a default CompareOperator is Unknown. The other operators are
        /// consecutive codes from 1 to 20 (0x14), not bit flags, and mostly come in
        /// positive/negated pairs such as IsNull/IsNotNull. Their Description text is what
        /// DescriptionAttribute readers get, for example "is not equal to" for IsNotEqualTo.
        /// </summary>
        Unknown = 0,
        [System.ComponentModel.Description("is null")]
        IsNull = 0x1,
        [System.ComponentModel.Description("is not null")]
        IsNotNull = 0x2,
        [System.ComponentModel.Description("is equal to")]
        IsEqualTo = 0x3,
        [System.ComponentModel.Description("is not equal to")]
        IsNotEqualTo = 0x4,
        [System.ComponentModel.Description("starts with")]
        StartsWith = 0x5,
        [System.ComponentModel.Description("does not start with")]
        DoesNotStartWith = 0x6,
        [System.ComponentModel.Description("ends with")]
        EndsWith = 0x7,
        [System.ComponentModel.Description("does not end with")]
        DoesNotEndWith = 0x8,
        [System.ComponentModel.Description("contains")]
        Contains = 0x9,
        [System.ComponentModel.Description("does not contain")]
        DoesNotContain = 0xA,
        [System.ComponentModel.Description("greater than")]
        GreaterThan = 0xB,
        [System.ComponentModel.Description("greater than or equals")]
        GreaterThanOrEquals = 0xC,
        [System.ComponentModel.Description("less than")]
        LessThan = 0xD,
        [System.ComponentModel.Description("less than or equals")]
        LessThanOrEquals = 0xE,
        [System.ComponentModel.Description("after")]
        After = 0xF,
        [System.ComponentModel.Description("on or after")]
        OnOrAfter = 0x10,
        [System.ComponentModel.Description("before")]
        Before = 0x11,
        [System.ComponentModel.Description("on or before")]
        OnOrBefore = 0x12,
        [System.ComponentModel.Description("throw")]
        Throw = 0x13,
        [System.ComponentModel.Description("does not throw")]
        DoesNotThrow = 0x14,
    }

    /// <summary>
    /// General method information for a query method or ordering clause.
    /// </summary>
    public interface ILinqQueryMethodInfo : ILinqMethodInfo
    {
        /// <summary>
        /// Gets or sets the query string that appears between the parenthesis of the form
        /// "Torrovio.Database.SqlServer2014.SqlServer2014.Query(" and ")".
        /// </summary>
        string QueryString { get; set; }

        /// <summary>
        /// AdditionalUsingsStart and AdditionalUsingsEnd can only be read; AdditionalUsings is the
        /// one usings value a caller can assign through this interface.
        /// </summary>
        string AdditionalUsingsStart { get; }

        string AdditionalUsingsEnd { get; }

        string AdditionalUsings { get; set; }

        /// <summary>
        /// UpdateParameters receives a ParameterCollection and returns nothing, so it works only by
        /// changing state.
        /// </summary>
        void UpdateParameters(ParameterCollection parameters);

        /// <summary>
        /// This has the same GetScriptCode(string) signature as IScriptMethodInfo, so a class
        /// implementing both interfaces satisfies both with one method.
        /// </summary>
        string GetScriptCode(string codeFragment);
    }
}
