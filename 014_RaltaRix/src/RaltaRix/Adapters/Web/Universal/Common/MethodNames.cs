namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Names of the methods and Win32 calls named in the browser window finder's trace messages
    /// </summary>
    internal static class MethodNames
    {
        public const string GetClassName = "GetClassName";
        public const string IsBrowserProcess = "IsBrowserProcess";
        public const string AreRectanglesSameWithScaling = "AreRectanglesSameWithScaling";
    }
}
