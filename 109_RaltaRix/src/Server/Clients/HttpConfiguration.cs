/*
 * Holds per-client HTTP settings: a header set fixed at construction plus settable credential,
 * proxy, content type, accept, timeout and redirect options.
 */
using System;

namespace RaltaRix.Server.Clients
{
public class HttpConfiguration (CustomHeaders headers)
{
    public bool UseDefaultCredentials { get; set; }

    public CustomHeaders Headers { get; } = headers;

    public Uri ProxyUri { get; set; }

    public string ContentType { get; set; }

    public string Accept { get; set; }

    public TimeSpan? Timeout { get; set; }

    public bool? AllowAutoRedirect { get; set; }
}
}
