namespace RaltaRix.Design
{
	/// <summary>
	/// Implements basic equality functionality using string comparisons between properties to
	/// determine equality.
	/// </summary>
	public abstract class Key 
	{
		/// <summary>
		/// Initialize a new instance of <see cref="Key"/>.
		/// </summary>
		protected Key () {}
	}
}
