/*
 * Defines the command-line options for an image analysis run, which the CommandLine parser fills
 * in: output format, where output goes, and the folder and file name used when writing to a file.
 * The Usage example is shown in the parser's generated help.
 */
using CommandLine;
using CommandLine.Text;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System.Collections.Generic;

namespace Torrovio.Diagnostics.EnvironmentService.Models
{
    public class ImageAnalyzerOptions
    {
        [Option("format", Default = OutputFormat.JSON, HelpText = "JSON | TEXT. How the results will be formatted for output. Default JSON.")]
        public OutputFormat Format { get; set; }
        /// <summary>
        /// The Default is a string, and the parser converts it to OutputType, so it must match an
        /// enum member name.
        /// </summary>
        [Option("output", Default = "File", HelpText = "StdOut | File. Where the output will be sent. Default StdOut.")]
        public OutputType Output { get; set; }
        /// <summary>
        /// There is no Default, so OutputFolder stays null when the switch is left out and reaches
        /// directory validation as null.
        /// </summary>
        [Option("outputFolder", HelpText = "Location where file is written. Defaults to Dalrera AppData folder.")]
        public string? OutputFolder { get; set; }
        [Option("outputFile", Default = "TorrovioImageAnalysisResults", HelpText = "Name of the output file. Defaults to 'TorrovioImageAnalysisResults'")]
        public string? OutputFile { get; set; }
        [Usage]
        public static IEnumerable<Example> Examples
        {
            get
            {
                // The example instance below is turned back into a command line for the help text,
                // and switches are grouped in that rendering.
                var unParserSettings = UnParserSettings.WithGroupSwitchesOnly();
                yield return new Example("Example on how to use options", unParserSettings, new ImageAnalyzerOptions
                {
                    Format = OutputFormat.TEXT,
                    Output = OutputType.File,
                    OutputFolder = "Path\\To\\File",
                    OutputFile = "TorrovioImageAnalysisResults.txt"
                });
            }
        }
    }
}
