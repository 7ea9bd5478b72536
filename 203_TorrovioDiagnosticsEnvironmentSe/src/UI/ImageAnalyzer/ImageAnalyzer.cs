using Torrovio.Diagnostics.Common.Services.Utilities.Environment;
using Torrovio.Diagnostics.Common.Startup.Services;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.EnvironmentService.UI.ImageAnalyzer;

/// <summary>
/// The Image Analyzer utility: the installed Torrovio products, their environment variables and the runtime's cache
/// folders (<see cref="ImageAnalyzerView"/>, shown with the ImageAnalyzerViewModel).
/// </summary>
public class ImageAnalyzer : IImageAnalyzerUtility
{
    private readonly IFileLoggerService mFileLoggerService;

    public ImageAnalyzer(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
        View = new ImageAnalyzerView();
    }

    public UserControl View { get; }

    public void Initialize()
    {
        mFileLoggerService.Debug($"Initializing the {nameof(ImageAnalyzer)}", LogCategories.ImageAnalyzer);
    }

    public void ProcessCommandLine(string[] args)
    {
        throw new NotImplementedException($"{nameof(ImageAnalyzer)} does not support command line");
    }
}
