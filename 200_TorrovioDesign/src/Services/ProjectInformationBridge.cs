/*
 * Exposes the current project path through IProjectInformationBridge by reading it from
 * IProjectInformationService on every access, so the value is never cached and always follows the
 * information service.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Design.Services
{
  [Service(typeof(IProjectInformationBridge))]
  public class ProjectInformationBridge : IProjectInformationBridge
  {
    public ProjectInformationBridge(IProjectInformationService projectInformationService)
    {
      mProjectInformationService = projectInformationService;
    }

    /// <summary>
    /// Gets the project path.
    /// </summary>
    public String ProjectPath { get { return mProjectInformationService.ProjectPath; } }

    /// <summary>
    /// Service to retrieve Project's Information
    /// </summary>
    private readonly IProjectInformationService mProjectInformationService;
  }
}
