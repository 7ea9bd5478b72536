/*
 * Declares a disposable client that returns the server URL and typed responses for named actions.
 * Responses can be compressed and can send a request header or read a response header back; batch
 * requests return ResponseResult items.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.Client
{
    public interface IResponseProvider : IDisposable
    {
        string GetServerUrl();

        T GetServerResponse<T>(string action, bool compression = false) where T : class;

        T GetServerResponseWithRequestHeader<T>(string action, bool compression, string header, string value) where T : class;

        IEnumerable<ResponseResult<T>> GetServerResponsesWithRequestHeader<T>(IEnumerable<string> actions, bool compression, string header, string value) where T : class;

        T GetServerResponseWithResponseHeader<T>(string action, bool compression, string header, out string value) where T : class;
    }
}
