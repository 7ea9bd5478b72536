using System.Diagnostics;
using System;


namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Delegate for tracing.
    /// </summary>
    public delegate void TraceDelegate(TraceLevel traceLevel, string message);

    /// <summary>
    /// Delegate for tracing exceptions.
    /// </summary>
    public delegate void TraceExceptionDelegate(Exception ex);
}
