/*
 * Contract for storing ImageAnalyzerOptions through Load and reading them back with GetOptions.
 */
using Torrovio.Diagnostics.EnvironmentService.Models;

namespace Torrovio.Diagnostics.EnvironmentService.Services;

public interface IImageAnalyzerOptionsLoaderService
{
    void Load(ImageAnalyzerOptions imageAnalyzerOptions);

    ImageAnalyzerOptions GetOptions();
}
