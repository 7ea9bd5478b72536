using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls;

/// <summary>
/// String switch match mode.
/// </summary>
public enum StringSwitchMatchMode
{
	/// <summary>
	/// Simple match mode.
	/// </summary>
	Simple = 0,

	/// <summary>
	/// Contains match mode.
	/// </summary>
	Contains,

	/// <summary>
	/// StartsWith match mode.
	/// </summary>
	StartsWith,

	/// <summary>
	/// EndsWith match mode.
	/// </summary>
	EndsWith,
}
