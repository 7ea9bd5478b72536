using System.Drawing;

namespace Torrovio.ProductLoader.Contracts
{
    /// <summary>
    /// A class that controls the show, hide, and the status text of the <see cref="Torrovio.ProductLoader.UI.SplashScreen"/>.
    /// The actual UI is on a separate thread from the controller.
    /// </summary>
    public interface ISplashScreenController
    {
        /// <summary>
        /// Opens the <see cref="Torrovio.ProductLoader.UI.SplashScreen"/> and starts on its own thread.
        /// This thread is a message pump and all <see cref="Torrovio.ProductLoader.UI.SplashScreen"/>
        /// API is synchronized to this thread.  The thread doesn't exit until <see cref="Close"/>
        /// is called.  Before returning, this method guarantees that the splash UI is initialized.
        /// </summary>
        /// <param name="splashImage">The image that goes above the progress bar.</param>
        /// <param name="showVersionInfo">
        /// If true indicates that there is room for version information
        /// on the logo's status bar.  Otherwise, the logo's status bar shows the entire
        /// progress bar.
        /// </param>
        /// <param name="initialText">The initial status text to display.</param>
        void Open(Image splashImage, bool showVersionInfo, string initialText);

        /// <summary>
        /// Closes the <see cref="Torrovio.ProductLoader.UI.SplashScreen"/> by sending it a request to close
        /// its form.
        /// </summary>
        void Close();

        /// <summary>
        /// Shows the splash screen
        /// </summary>
        void Show();

        /// <summary>
        /// Stops any running status marquee and modifies the status text to the supplied string.
        /// </summary>
        /// <param name="statusText">The new text for the status area.</param>
        void Show(string statusText);

        /// <summary>
        /// Starts a status marquee with the supplied text.
        /// </summary>
        /// <param name="statusText">The text shown by the marquee.</param>
        void ShowMarquee(string statusText);

        /// <summary>
        /// Hides the splash screen.
        /// </summary>
        void Hide();

        /// <summary>
        /// Sets a new splash screen image.
        /// </summary>
        /// <param name="image">The new image to use.</param>
        void SetImage(Image image);

        /// <summary>
        /// Stop any running status marquee.
        /// Sets the status text on the <see cref="Torrovio.ProductLoader.UI.SplashScreen"/>.
        /// </summary>
        /// <param name="statusText">The new text for the status area.</param>
        void SetStatusText(string statusText);

        /// <summary>
        /// Sets the version string in the bottom right corner in the splash form.
        /// </summary>
        /// <param name="version">The version string.</param>
        void SetVersion(string version);
    }
}
