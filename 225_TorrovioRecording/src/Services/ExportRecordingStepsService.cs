/*
 * Builds a Word document that describes recorded steps and then opens it. ExportToWord creates a
 * uniquely named .docx in a folder under the temp path and writes a title page with the logo,
 * title, author, subject, product version and date. It then writes each step's header, description
 * and screenshot (or a placeholder), saves the file and starts it through the process service. All
 * content goes through the IWordDocumentService from the factory, which is disposed when the
 * method ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

using DocumentFormat.OpenXml.Wordprocessing;

using RaltaRix;

using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Recording.Services
{

  /// <summary>
  /// This class is used to export the recorded steps.
  /// </summary>
  [ServiceAttribute(typeof(IExportRecordingStepsService), ServiceType.Message, SupportedContainers.Studio | SupportedContainers.Sandbox)]
  public class ExportRecordingStepsService : IExportRecordingStepsService
  {
    private const string DOC_TITLE = "Execution Steps";
    private const string DOC_AUTHOR = "Dalrera Inc.";
    private const string DOC_SUBJECT = "Created with Torrovio Robot Studio";
    private const string DOC_EXT = ".docx";
    /// <summary>
    /// The trailing backslash is needed because the path is built by string concatenation.
    /// </summary>
    private const string EXPORT_FOLDER = @"RecordingExports\";

    private readonly IDirectoryService mDirectoryService;
    private readonly IProcessService mProcessService;
    private readonly IWordDocumentServiceFactory mWordDocumentServiceFactory;
    private readonly IScreenshotService mScreenshotService;

    public ExportRecordingStepsService(IDirectoryService directoryService, IProcessService processService,
                                        IWordDocumentServiceFactory workDocumentServiceFactory, IScreenshotService screenshotService)
    {
      mDirectoryService = directoryService;
      mProcessService = processService;
      mWordDocumentServiceFactory = workDocumentServiceFactory;
      mScreenshotService = screenshotService;
    }

    /// <summary>
    /// This function exports the recorded steps to a Microsoft Word document.
    /// This function creates a word document that has a header with the document title and number of steps,
    /// and all the steps that were recorded.
    /// Each step has the following details in the document: Header with Step Name - Step Type [eg: Input of AppExplorer.Launch Application], 
    /// an Image of the step the Step and Step Description.
    /// </summary>
    /// <param name="steps"> Steps that are recorded.</param>
    public void ExportToWord(IEnumerable<Step> steps)
    { 
      if (steps == null)
      {
        throw new ArgumentNullException("steps");
      }

      // "d" gives the current culture's short date pattern; the leading space lets it be appended
      // straight after the title in the footer.
      string todayDate = " " + DateTime.Today.ToString("d");

      string fileLocation = Path.GetTempPath() + EXPORT_FOLDER;

      if (!mDirectoryService.DirectoryExists(fileLocation))
      {
        mDirectoryService.CreateDirectory(fileLocation);
      }
   
      // A GUID name means repeated exports never overwrite an earlier file.
      string fileName = Guid.NewGuid().ToString() + DOC_EXT;
      string resourceFile = fileLocation + fileName;

      using IWordDocumentService wordDocService = mWordDocumentServiceFactory.Create(resourceFile);
      
      // The footer text is the title followed by the date.
      wordDocService.GenerateFooterPart(DOC_TITLE + todayDate);
      wordDocService.AddWordDocBody(wordDocService.GenerateFooterSettings());
      wordDocService.AddWordDocPadding(6, JustificationValues.Center, 10, "Arial");
      wordDocService.AddWordDocImage(GetLogo(), JustificationValues.Center);
      wordDocService.AddWordDocPadding(3, JustificationValues.Center, 10, "Arial");
      wordDocService.AddWordDocText(DOC_TITLE, JustificationValues.Center, 18, "Arial", false);
      wordDocService.AddWordDocText(DOC_AUTHOR, JustificationValues.Center, 14, "Arial", false);
      wordDocService.AddWordDocText(DOC_SUBJECT, JustificationValues.Center, 14, "Arial", false);
      wordDocService.AddWordDocText(EnvironmentProperties.ProductVersion.ToString(), JustificationValues.Center, 14, "Arial", false);
      wordDocService.AddWordDocText(todayDate, JustificationValues.Center, 14, "Arial", false);
      wordDocService.AddWordDocPadding(1, JustificationValues.Center, 10, "Arial");

      foreach (Step step in steps)
      {
        string stepHeader;

        // Input takes precedence: a non-default input type gives "Input of App.Control", otherwise
        // a non-default output type gives "Output of App.Control", and otherwise the action
        // description becomes the prefix.
        if (step.PrimaryInput.InputType != default)
        {
          stepHeader = "Input of " + step.ApplicationName + "." + step.ControlName;
        }
        else if (step.OutputInfo.OutputType != default)
        {
          stepHeader = "Output of " + step.ApplicationName + "." + step.ControlName;
        }
        else
        {
          stepHeader = $"{step.ActionDescription} of {step.ApplicationName}.{step.ControlName}";
        }

        wordDocService.AddWordDocText(stepHeader, JustificationValues.Left, 10, "Arial", true);

        string stepDesciption = step.ActionDescription;

        // The description is added only when it has visible text, and it is trimmed first.
        if (!string.IsNullOrWhiteSpace(stepDesciption))
        {
          wordDocService.AddWordDocText(stepDesciption.Trim(), JustificationValues.Left, 8, "Arial", true);
        }

        // The screenshot is looked up by control id; when none is found, a placeholder part is
        // written, so every step keeps the same layout.
        Image stepImage = mScreenshotService.GetScreenShotImage(step.ControlId);
        
        if (stepImage != null)
        {
          wordDocService.AddWordDocImage(stepImage, JustificationValues.Left);
        }
        else
        {
          wordDocService.AddNoScreenshotPart();
        }

        wordDocService.AddWordDocPadding(1, JustificationValues.Left, 10, "Arial");
      }


      // Saved before the process starts, so the opened file is complete.
      wordDocService.SaveWordDocument();

      mProcessService.StartProcess(resourceFile);
    }

    /// <summary>
    /// Loads the logo embedded in the assembly under this manifest name; if no such resource
    /// exists, the stream is null and constructing the Bitmap fails.
    /// </summary>
    private Image GetLogo()
    {
      Image logo;
      Assembly myAssembly = Assembly.GetExecutingAssembly();
      Stream myStream = myAssembly.GetManifestResourceStream(@"Torrovio.Recording.Services.Torrovio-logo.jpg");
      Bitmap bImg = new Bitmap(myStream);
      logo = bImg;
      return logo;
    }
  }
}
