namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Flags of SetWindowPos (user32.dll) the step highlighter passes to <see cref="IWinApiHelper.SetWindowPos"/>.
/// </summary>
internal static class Constants
{
    public const uint SWP_NOSIZE = 0x0001;
    public const uint SWP_NOMOVE = 0x0002;
    public const uint SWP_NOACTIVATE = 0x0010;
    public const uint SWP_NOOWNERZORDER = 0x0200;
}
