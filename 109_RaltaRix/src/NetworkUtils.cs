using System.IO;

using Newtonsoft.Json;

namespace RaltaRix
{
	/// <summary>
	/// extends the MemoryStream class to deal with reading json encoded content
	/// </summary>
	public static class NetworkUtils
	{
		/// <summary>
		/// Deserializes the stream's remaining text, so the stream is disposed afterwards and
		/// cannot be read again.
		/// </summary>
		public static TModel ReadAs<TModel>(this MemoryStream content)
		{
			return JsonConvert.DeserializeObject<TModel>(content.ReadAsString());
		}

		public static string ReadAsString(this MemoryStream content)
		{
			// Disposing the reader also closes the stream; reading starts at the current position,
			// not at zero.
			using (var sr = new StreamReader(content))
				return sr.ReadToEnd();
		}
	}
}
