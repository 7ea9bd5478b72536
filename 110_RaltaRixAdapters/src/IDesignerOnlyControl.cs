/*
 * Exposes a message string for a control marked as designer-only.
 */
namespace RaltaRix.Adapters
{
	public interface IDesignerOnlyControl
	{
		string DesignerMessage { get; }
	}
}
