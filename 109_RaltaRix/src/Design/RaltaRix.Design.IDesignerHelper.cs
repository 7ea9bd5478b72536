/*
 * Lets designer code ask whether a paste is in progress; Initialize supplies the designer host the
 * helper works with.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Design;

/// <summary>
///  Helps determine what is going on when in the	designer.
/// </summary>
public interface IDesignerHelper
{
	/// <summary>
	///  Gets a value indicating that the component are being pasted from the
	/// 	desginer.
	/// </summary>
	bool Pasting
	{
		get;
	}

	void Initialize(IDesignerHost host);
}
