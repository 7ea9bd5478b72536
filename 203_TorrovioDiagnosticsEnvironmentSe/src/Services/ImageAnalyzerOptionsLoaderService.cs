/*
 * Checks each parsed command-line option with the validation service and stores the accepted ones
 * as settings under the same names as their switches. Format and output text is stored
 * lower-cased. A rejected value is only logged, sometimes after a fallback is put on the options
 * object, and is never stored as a setting. Load keeps the options object afterwards, and
 * GetOptions returns it, or null if Load hasn't run.
 */
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.EnvironmentService.Models;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [ServiceAttribute(typeof(IImageAnalyzerOptionsLoaderService), ServiceType.Cli)]
    public class ImageAnalyzerOptionsLoaderService : IImageAnalyzerOptionsLoaderService
    {
        private const string CLASS_NAME = nameof(ImageAnalyzerOptionsLoaderService);
        private readonly IEnvironmentValidationService mEnvironmentValidationService;
        private readonly IEnvironmentServiceSettingsService mEnvironmentServiceSettingsService;
        private readonly IFileLoggerService mFileLoggerService;
        /// <summary>
        /// Assigned only at the end of Load, so it holds the options after any fallbacks were
        /// applied.
        /// </summary>
        private ImageAnalyzerOptions mImageAnalyzerOptions;
        public ImageAnalyzerOptionsLoaderService(IEnvironmentServiceSettingsService environmentServiceSettingsService, IEnvironmentValidationService environmentValidationService, IFileLoggerService fileLoggerService)
        {
            this.mEnvironmentValidationService = environmentValidationService;
            this.mEnvironmentServiceSettingsService = environmentServiceSettingsService;
            this.mFileLoggerService = fileLoggerService;
        }
        public void Load(ImageAnalyzerOptions imageAnalyzerOptions)
        {
            const string METHOD_NAME = $"{CLASS_NAME}.{nameof(Load)}";
            // Validate Format and Save.
            if (this.mEnvironmentValidationService.ValidateOutputFormat("format", imageAnalyzerOptions.Format.ToString(), out var parsedFormat))
            {
                // The validated value's text is stored lower-cased, so a JSON format is saved as
                // "json".
                this.mEnvironmentServiceSettingsService.AddSetting("format", parsedFormat.ToString().ToLower());
                mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(ImageAnalyzerOptions.Format)} = {imageAnalyzerOptions.Format}]", LogCategories.ENVIRONMENT);
            } else
            {
                // On rejection the options object falls back to JSON, but no format setting is
                // added here.
                imageAnalyzerOptions.Format = OutputFormat.JSON;
                this.mFileLoggerService.Warn($"{METHOD_NAME}: '{imageAnalyzerOptions.Output}' is not a valid format option.", LogCategories.ENVIRONMENT);
            }
            // Validate Output and Save.
            if (this.mEnvironmentValidationService.ValidateOutputType("output", imageAnalyzerOptions.Output.ToString(), out var parsedOutput))
            {
                this.mEnvironmentServiceSettingsService.AddSetting("output", parsedOutput.ToString().ToLower());
                this.mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(ImageAnalyzerOptions.Output)} = {imageAnalyzerOptions.Output.ToString()}]", LogCategories.ENVIRONMENT);
            }
            else
            {
                // On rejection the options object falls back to File, but no output setting is
                // added here.
                imageAnalyzerOptions.Output = OutputType.File;
                this.mFileLoggerService.Warn($"{METHOD_NAME}: '{imageAnalyzerOptions.Output}' is not a valid output option.", LogCategories.ENVIRONMENT);
            }
            // Validate Output Folder and Save.
            if (this.mEnvironmentValidationService.ValidateDirectory("outputFolder", imageAnalyzerOptions.OutputFolder, out var parsedFolder))
            {
                this.mEnvironmentServiceSettingsService.AddSetting("outputFolder", parsedFolder);
                this.mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(ImageAnalyzerOptions.OutputFolder)} = {parsedFolder}]", LogCategories.ENVIRONMENT);
            }
            else
            {
                this.mFileLoggerService.Warn($"{METHOD_NAME}.{nameof(ImageAnalyzerOptions.OutputFolder)}: '{imageAnalyzerOptions.OutputFolder}' is not a valid directory", LogCategories.ENVIRONMENT);
            }
            // Validate Output File and Save.
            if (this.mEnvironmentValidationService.ValidateString("outputFile", imageAnalyzerOptions.OutputFile, out var parsedFile))
            {
                this.mEnvironmentServiceSettingsService.AddSetting("outputFile", parsedFile);
                this.mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(ImageAnalyzerOptions.OutputFile)} = {parsedFile}]", LogCategories.ENVIRONMENT);
            }
            else
            {
                // A rejected file name is cleared to empty on the options object, and no
                // outputFile setting is added.
                imageAnalyzerOptions.OutputFile = string.Empty;
                this.mFileLoggerService.Warn($"{METHOD_NAME}.{nameof(ImageAnalyzerOptions.OutputFile)}: '{imageAnalyzerOptions.OutputFile}' is not a valid File", LogCategories.ENVIRONMENT);
            }
            this.mImageAnalyzerOptions = imageAnalyzerOptions;
        }
        public ImageAnalyzerOptions? GetOptions()
        {
            // Returns null until Load has run.
            return this.mImageAnalyzerOptions;
        }
    }
}
