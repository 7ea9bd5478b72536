/*
 * Read-only comment text plus a settable part id the comment is anchored to.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface ICommentBlock
    {
        string Text { get; }
        int AnchoredPartId { get; set; }
    }
}
