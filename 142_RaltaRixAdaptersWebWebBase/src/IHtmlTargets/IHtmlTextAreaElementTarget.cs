/*
 * Adds text area members beside the form item contract: a default value, a read-only flag, column
 * and row counts, and wrapping.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML text area element target.
    /// </summary>
    public interface IHtmlTextAreaElementTarget : IHtmlElementTarget, IHtmlFormElementItem
    {
        string DefaultValue { get; set; }

        bool ReadOnly { get; set; }

        int Columns { get; set; }

        int Rows { get; set; }

        bool Wrap { get; set; }
    }
}
