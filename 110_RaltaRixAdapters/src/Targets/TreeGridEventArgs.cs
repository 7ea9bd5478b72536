/*
 * Defines the tree grid event delegate and its arguments, which pass the row and column to
 * GridEventArgs and add the tree node's path.
 */
namespace RaltaRix.Adapters.Targets
{
	using System.Windows.Forms;

	/// <summary>
	/// Represents the method that handles tree grid cell events.
	/// </summary>
	public delegate void TreeGridTargetEventHandler(object sender, TreeGridEventArgs args);
}

namespace RaltaRix.Adapters.Targets
{
	/// <summary>
	/// The cell of a tree grid event: its row, column and the path of its tree node.
	/// </summary>
	public class TreeGridEventArgs : GridEventArgs
	{
		public TreeGridEventArgs(int row, int column, string path) : base(row, column)
		{
			Path = path;
		}

		/// <summary>
		/// Get-only, so it is set once in the constructor and holds whatever path the caller
		/// passed, including null.
		/// </summary>
		public string Path { get; }
	}
}
