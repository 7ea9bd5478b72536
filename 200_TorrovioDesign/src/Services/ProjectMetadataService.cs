/*
 * Adapts IProjectInformationService to IProjectMetadataService. ProjectPath and ProjectId are read
 * through on every access. Deployed is always false. TopLevelProjectPath is a plain settable
 * property that nothing in this class assigns, so it stays null until a caller sets it.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
  /// <summary>
  /// Provides access to project metadata.
  /// </summary>
  public class ProjectMetadataService : IProjectMetadataService
  {
    #region Constructors

    /// <summary>
    /// Instantiates the current instance.
    /// </summary>
    /// <param name="projectInformationService">An information specific to the current workspace.</param>
    public ProjectMetadataService(IProjectInformationService projectInformationService)
    {
      mProjectInformationService = projectInformationService;
    }
    #endregion

    #region IProjectMetaDataService Members
    /// <summary>
    /// Gets whether the project in question has been deployed.
    /// </summary>
    public Boolean Deployed { get { return false; } }

    /// <summary>
    /// Gets the project path.
    /// </summary>
    public String ProjectPath
    {
      get
      {
        return mProjectInformationService.ProjectPath;
      }
    }

    /// <summary>
    /// The id is passed through unchanged, with no caching or validation.
    /// </summary>
    public String ProjectId
    {
      get { return mProjectInformationService.ProjectId; }
    }

    /// <summary>
    /// Gets the information of the project that the referneces coms from.
    /// </summary>
    public String TopLevelProjectPath { get; set; }
    #endregion

    #region Private Fields
    /// <summary>
    /// The field is not readonly, but the constructor is the only place in this class that assigns
    /// it.
    /// </summary>
    private IProjectInformationService mProjectInformationService;
    #endregion
  }
}
