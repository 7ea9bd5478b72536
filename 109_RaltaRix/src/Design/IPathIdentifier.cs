/*
 * Exposes a read-only design component file path.
 */
namespace RaltaRix.Design
{
	/// <summary>
	/// This interface is implemented on the container of design components
	/// </summary>
	public interface IPathIdentifier
	{
		string DesignComponentFilePath
		{ get; }
	}
}
