/*
 * Sends JSON GET and POST requests through one HttpClient that is built at construction. Requests
 * pass through the supplied RefreshTokenHandler first and then an HttpClientHandler, whose proxy
 * behaviour comes from AppSettings.RobotManagerProxy. The Authorization header is computed once
 * from the authentication options when the client is created, so later changes to those options do
 * not reach this instance. Callers get the raw response back and must check its status themselves.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Services.RefreshToken;

namespace Torrovio.RpaService.Service.Client
{
	public class NetworkClient : IDisposable
	{
		readonly IAuthenticationOptionsService mOptionsService;
		readonly RefreshTokenHandler mRefreshTokenHandler;
		const string DISABLE_PROXY = "none";
		const string HTTP_MEDIA_JSON = "application/json";

		private readonly HttpClient mClient;
		/// <summary>
		/// The constructor throws ApplicationException if the options lack a token or credentials,
		/// because the header is built here.
		/// </summary>
		public NetworkClient(IAuthenticationOptionsService optionsService, RefreshTokenHandler refreshTokenHandler)
		{
			mOptionsService = optionsService;
			mRefreshTokenHandler = refreshTokenHandler;
			mClient = CreateHttpClient();
		}

		public async Task<HttpResponseMessage> PostAsync(string url, object content)
		{
			if (string.IsNullOrWhiteSpace(url))
			{
				throw new ArgumentNullException(nameof(url));
			}
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}
			Loggers.Info($"NetworkClient - sending POST request to URL '{url}'.");
			string dataString = JsonConvert.SerializeObject(content);
			// The content is serialized with Json.NET into a UTF-8 body labelled application/json;
			// a non-success status is returned, not thrown.
			HttpResponseMessage response = await mClient.PostAsync(url, new StringContent(dataString, Encoding.UTF8, HTTP_MEDIA_JSON));
			return response;
		}

		public async Task<HttpResponseMessage> GetAsync(string url)
		{
			if (string.IsNullOrWhiteSpace(url))
			{
				throw new ArgumentNullException(nameof(url));
			}
			Loggers.Info($"NetworkClient - sending GET request to URL '{url}'.");
			HttpResponseMessage response = await mClient.GetAsync(url);
			return response;
		}

		public void Dispose()
		{
			// By default, disposing the HttpClient also disposes the handler chain it was built
			// on.
			mClient?.Dispose();
		}

		public static string UrlCombine(string url1, string url2)
		{
			if (string.IsNullOrWhiteSpace(url1)) { return url2; }
			if (string.IsNullOrWhiteSpace(url2)) { return url1; }
			// Joins with exactly one slash, so 'base/' and '/register' give 'base/register'. A
			// blank side returns the other side unchanged, even if that side is null.
			return url1.TrimEnd('/') + "/" + url2.TrimStart('/');
		}

		/// <summary>
		/// Blank input gives null, and 'none' in any case gives a relative Uri holding 'none'.
		/// Anything else must parse as an absolute Uri, or the constructor throws
		/// UriFormatException.
		/// </summary>
		public static Uri CreateProxyUri(string proxy)
		{
			if (string.IsNullOrWhiteSpace(proxy))
			{
				return null;
			}
			else if (proxy.Equals(DISABLE_PROXY, StringComparison.OrdinalIgnoreCase))
			{
				return new Uri(DISABLE_PROXY, UriKind.Relative);
			}
			else
			{
				return new Uri(proxy, UriKind.Absolute);
			}
		}

		private HttpClient CreateHttpClient()
		{
			HttpClientHandler client = new HttpClientHandler();
			if (string.IsNullOrWhiteSpace(AppSettings.RobotManagerProxy))
			{
				Loggers.Info("NetworkClient - No proxy address provided, using default system proxy settings.");
			}
			else if (AppSettings.RobotManagerProxy.Equals(DISABLE_PROXY, StringComparison.OrdinalIgnoreCase))
			{
				Loggers.Info($"NetworkClient - proxy address set to '{AppSettings.RobotManagerProxy}', default proxy will be disabled.");
				client.UseProxy = false;
			}
			else
			{
				Loggers.Info($"NetworkClient - proxy address provided, will use server '{AppSettings.RobotManagerProxy}'.");
				client.UseProxy = true;
				client.Proxy = new WebProxy(AppSettings.RobotManagerProxy)
				{
					UseDefaultCredentials = true
				};
			}

			// The token handler gets its inner handler before the HttpClient is built on it, so
			// every request goes through the refresh token handler before it reaches the network.
			mRefreshTokenHandler.InnerHandler = client;
			HttpClient httpClient = new HttpClient(mRefreshTokenHandler);
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(HTTP_MEDIA_JSON));
			httpClient.DefaultRequestHeaders.Authorization = GetAuthenticationHeader();

			return httpClient;
		}

		private AuthenticationHeaderValue GetAuthenticationHeader()
		{
			if (mOptionsService.AuthenticationOptions.UseToken)
			{
				if (CredentialHelper.IsNullOrEmpty(mOptionsService.AuthenticationOptions.Token.AccessToken))
				{
					throw new ApplicationException("Token is not available in AuthenticationOptions.");
				}
				return new AuthenticationHeaderValue("Bearer", mOptionsService.AuthenticationOptions.Token.AccessToken.ToStringExtension());
			}
			else if ((mOptionsService.AuthenticationOptions.Username == null) || (mOptionsService.AuthenticationOptions.Password == null))
			{
				throw new ApplicationException("User name or password is not available in AuthenticationOptions.");
			}
			else
			{
				// Basic credentials are 'user:password', encoded as UTF-8 and then Base64; for
				// example, user 'a' and password 'b' give 'YTpi'.
				string credentials = mOptionsService.AuthenticationOptions.Username.ToStringExtension() + ":" + mOptionsService.AuthenticationOptions.Password.ToStringExtension();
				string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
				return new AuthenticationHeaderValue("Basic", encoded);
			}
		}
	}
}
