namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// The property names of the invoke result JSON the extension answers an invoke with (JSONHelper reads them by name).
    /// </summary>
    public enum InvokeResultProperty
    {
        operationResult,
        invokeResult,
        exceptionMessage
    }
}
