/*
 * Chains a DelegatingHandler to an HttpClientHandler by assigning it as the handler's
 * InnerHandler, rejecting null for either, and exposes the linked handler.
 */
using System;
using System.Net.Http;

namespace RaltaRix.Server.Clients
{
public class DelegatingHandlerWrapper : IDelegatingHandler
{
    public DelegatingHandlerWrapper(DelegatingHandler handler, HttpClientHandler innerHandler)
    {
        if (handler is null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        if (innerHandler is null)
        {
            throw new ArgumentNullException(nameof(innerHandler));
        }

        Handler = handler;
        // This changes the passed handler itself, so that instance stays wired to this inner
        // handler.
        Handler.InnerHandler = innerHandler;
    }

    public DelegatingHandler Handler { get; }
}
}
