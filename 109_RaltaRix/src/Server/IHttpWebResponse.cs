/*
 * Read-only view of an HTTP response: success flag, request URI, status code, headers and content
 * type. It also gives the body as a MemoryStream and as a byte array, the raw HttpResponseMessage,
 * any HttpRequestException, and an error message method.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;

using RaltaRix.Server.Clients;

namespace RaltaRix.Server
{
    public interface IHttpWebResponse
    {
        bool Success { get; }
        Uri RequestUri { get; }
        HttpRequestException Exception { get; }
        HttpStatusCode StatusCode { get; }
        CustomHeaders Headers { get; }
        string ContentType { get; }
        MemoryStream Content { get; }
        byte[] ByteArrayContent { get; }
        HttpResponseMessage ResponseMessage { get; }
        string GetErrorMessage();
    }
}
