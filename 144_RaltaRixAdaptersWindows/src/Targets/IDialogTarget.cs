using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// A dialog box: a form that a process shows modally.
	/// </summary>
	public interface IDialogTarget : IFormTarget
	{
	}
}
