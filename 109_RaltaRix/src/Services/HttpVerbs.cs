namespace RaltaRix.Services
{
	/// <summary>
	/// HTTP request methods in alphabetical order, so the enum's default value of 0 is Delete.
	/// </summary>
	public enum HttpVerbs
	{
		Delete,
		Get,
		Head,
		Options,
		Patch,
		Post,
		Put
	}
}
