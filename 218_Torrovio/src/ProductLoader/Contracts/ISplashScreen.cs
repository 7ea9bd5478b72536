/*
 * Declares the splash window that SplashScreenController drives: Run hosts its message pump,
 * LoadedWaitHandle signals a loaded form, and the rest update image, visibility, status and
 * version.
 */
using System;
using System.Drawing;
using System.Threading;

namespace Torrovio.ProductLoader.Contracts
{
    public interface ISplashScreen : IDisposable
    {
        ManualResetEvent LoadedWaitHandle { get; }

        void Run();

        void SetImage(Image image);

        void ShowSplash();

        void HideSplash();

        void CloseSplash();

        void ShowVersionInfo();

        void HideVersionInfo();

        void SetStatusText(string statusMessage);

        void SetVersion(string version);
    }
}
