using System.Net;
using System.Net.Http;
using System.Security;
using Torrovio.Core.Models;
namespace Torrovio.Core.Services
{
    public interface IHttpClientService
    {
        void Dispose();
        Boolean Initialized { get; }
        void InitializeClient(Boolean useDefaultCredentials, String proxyAddress);
        void SetTimeout(Int32 timeoutMilliseconds);
        void ResetClient();
        void SetBearerAuthorization(SecureString bearer);
        void SetBasicAuthorization(String userName, SecureString password);
        void SetClient(HttpClient client, HttpClientHandler handler);
        void ClearAuthorization();
        void SetAcceptHeader(IEnumerable<String> values);
        void SetHeader(String headerName, IEnumerable<String> values);
        HttpResponseMessage Post(String requestUri, HttpContent content);
        Boolean PostMultipart( String requestUri, IEnumerable<MultipartContentInfo> multipartInfos, out HttpStatusCode statusCode, out String responseContent);
        HttpResponseMessage Delete(String requestUri);
        HttpResponseMessage Patch(String requestUri, HttpContent content);
        HttpResponseMessage Get(String requestUri);
    }
}
