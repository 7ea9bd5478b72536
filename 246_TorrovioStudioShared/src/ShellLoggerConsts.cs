namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The log categories of the studio's shell.
    /// </summary>
    public static class ShellLoggerConsts
    {
        public static readonly string AUTOPILOT = "Autopilot";
        public static readonly string SHELL = "Shell";
        public static readonly string TYPE_EDITOR = "Type Editor";
    }
}
