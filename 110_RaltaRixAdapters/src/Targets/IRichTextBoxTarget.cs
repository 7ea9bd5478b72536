/*
 * Text box target that adds reading and writing its Rtf content.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IRichTextBoxTarget : ITextBoxBaseTarget
    {
        string Rtf { get; set; }
    }
}
