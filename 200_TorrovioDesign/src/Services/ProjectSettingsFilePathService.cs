/*
 * Supplies the settings file path as the file-name part of the current project path, obtained from
 * the file service on every read. Any exception from that call is logged under the settings
 * category together with the project path, and the property then returns null, so callers must
 * handle a null result.
 */
using System;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services
{
  [Service(typeof(IProjectSettingsFilePathService), ServiceType.Service, SupportedContainers.Studio | SupportedContainers.Designer)]
  public class ProjectSettingsFilePathService : IProjectSettingsFilePathService
  {
    public ProjectSettingsFilePathService(ILogger logger,
                                          IProjectMetadataService projectMetadataService,
                                          IFileService fileService) 
    {
      mLogger = logger;
      mProjectMetadataService = projectMetadataService;
      mFileService = fileService;
    }

    #region IProjectSettingsFilePathService Members
    /// <summary>
    /// Gets the settings file name and path.
    /// </summary>
    /// <value>
    /// Returns the settings file.
    /// </value>
    public String SettingsFilePath
    {
      get
      {
        try
        {
          // The project path is read anew each time, so the value follows whichever project is
          // current.
          return mFileService.GetFileName(mProjectMetadataService.ProjectPath);
        }
        catch
        {
          mLogger.LogError<ProjectSettingsFilePathService>(StudioLoggerConsts.SETTINGS, "Error getting file name from project path '" + mProjectMetadataService.ProjectPath + "'.");

          return null;
        }
      }
    }
    #endregion

    private readonly ILogger mLogger;
    private readonly IProjectMetadataService mProjectMetadataService;
    private readonly IFileService mFileService;
  }
}
