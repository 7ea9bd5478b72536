/*
 * Marks an automator's AI generation status: none, newly generated, or generated.
 */
namespace RaltaRix.Automation
{
	public enum AIGenerated
	{
		None,
		NewlyGenerated,
		Generated
	}
}
