namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Position on the screen and size of a window.
    /// </summary>
    public class WindowSize
    {
        public double ScreenLeft { get; set; }

        public double ScreenTop { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
