namespace RaltaRix.Automation
{
	/// <summary>
	/// Marks a component whose members may be renamed or changed while it is designed, so that the
	/// blocks that use it follow those changes.
	/// </summary>
	public interface IMutableComponent
	{
	}
}
