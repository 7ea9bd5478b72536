/*
 * Declares where results go and in which format. Also declares the contract that gathers
 * environment variables, installed software and per-cache-folder comparison results, then writes
 * them out.
 */
using Torrovio.Diagnostics.EnvironmentService.DataModels;

namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;

public enum OutputType
{
    StdOut,
    File
}

public enum OutputFormat
{
    JSON,
    TEXT
}

public interface IImageAnalysisService
{
    Dictionary<string, string> GetTorrovioEnvironmentVariables();
    Dictionary<string, string> GetTorrovioInstalledSoftware();
    List<CacheFolderResult> AnalyzeCacheFolderContents();    
    void GetResults(OutputType outputType, OutputFormat format, string exportFileLocation, string exportFileName);
    string GetRuntimeCacheFolder();
}
