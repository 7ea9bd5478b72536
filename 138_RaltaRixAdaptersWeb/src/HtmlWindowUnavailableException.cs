namespace RaltaRix.Adapters.Web
{
	#region Using Directives

    using Torrovio.Exceptions;

	#endregion

	/// <summary>
	/// The exception that is thrown when a window instance could not be retrieved.
	/// </summary>
    public class HtmlWindowUnavailableException: 
        BaseApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlWindowUnavailableException"/> class.
		/// </summary>
		public HtmlWindowUnavailableException():
			base("Could not retrieve window.")
		{
		}
	}
}
