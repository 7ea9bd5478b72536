/*
 * Extension methods on bool: a negation helper and a list of the type names the class extends.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Extensions
{
	/// <summary>
	/// Class BooleanExtension.
	/// </summary>
	public static class BooleanExtension
	{
		/// <summary>
		/// Returns a new one-item array naming System.Boolean on each access.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
		public static string[] ExtendTypes => new[] { "System.Boolean" };

		/// <summary>
		/// Returns the logical negation of the value, so true becomes false.
		/// </summary>
		[Description("Reverses the specified input boolean value.")]
		public static bool Not(this bool booleanValue) => !booleanValue;
	}
}
