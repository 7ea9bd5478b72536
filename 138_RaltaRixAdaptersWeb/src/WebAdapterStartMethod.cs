namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// How the web adapter starts Internet Explorer (see <see cref="WebAdapter.StartMethod"/>).
	/// </summary>
	public enum WebAdapterStartMethod
	{
		/// <summary>Starts a new Internet Explorer process.</summary>
		Start,
	}
}
