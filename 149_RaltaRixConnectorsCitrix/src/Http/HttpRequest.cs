using RaltaRix;
using RaltaRix.Connectors.Citrix.Http;

namespace RaltaRix.Connectors.Citrix.Http
{
	/// <summary>
	///		Supported HTTP response codes
	/// </summary>
	public enum HttpCode
	{
		//
		// Summary:
		//     The response code is not known.
		Unknown = 0,
		//
		// Summary:
		//     All.Equals to 200. The request was successful, and the requested information
		//     is in the response. This is the most common status code to receive.
		OK = 200,
		//
		// Summary:
		//     All.Equals to 302. The requested information is located at the URI specified
		//     in the Location header. The default action when this status is received is to
		//     follow the Location header associated with the response. When the original request
		//     method was POST, the redirected request will use the GET method.
		Found = 302,
		//
		// Summary:
		//     All.Equals to 404. The requested resource does not exist on the server.
		NotFound = 404
	}

	/// <summary>
	///		Supported HTTP command codes
	/// </summary>
	public enum HttpCommandCode
	{
		/// <summary>
		///		Get
		/// </summary>
		Get = 0,

		/// <summary>
		///		Post
		/// </summary>
		Post = 1
	}
}
