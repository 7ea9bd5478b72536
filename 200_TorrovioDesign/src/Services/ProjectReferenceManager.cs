/*
 * Manages the assembly reference list stored in workspace settings under ASSEMBLY_REFERENCES.
 * Reading names goes through IProjectReferencesService, which supplies both the current and the
 * default references. Adding and removing edit the raw string array held by the settings service
 * and write the whole array back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.RaltaRix.Settings;
using Torrovio.Core.Services;
using Torrovio.Core.Models;

namespace Torrovio.Design.Services
{
  [Service(typeof(IProjectReferenceManager))]
  public class ProjectReferenceManager : IProjectReferenceManager
  {
    #region Constructor
    /// <summary>
    /// Creates a new instance of the ProjectReferenceManager class.
    /// </summary> 
    /// <param name="workspaceSettingsService">Workspace settings service.</param>
    /// <param name="projectReferencesService">Project references service.</param>
    public ProjectReferenceManager(IWorkspaceSettingsService workspaceSettingsService,
                                   IProjectReferencesService projectReferencesService)         
    {
      mWorkspaceSettingsService = workspaceSettingsService;
      mProjectReferencesService = projectReferencesService;            
    }
    #endregion

    #region IProjectReferenceManager Members
    /// <summary>
    /// Gets all of the optional project references.
    /// </summary>
    /// <returns>
    /// Returns the optional project reference names.
    /// </returns>
    public IEnumerable<String> GetReferenceNames()
    {
      // The Select is deferred, so the names reflect the references service at the time of
      // enumeration.
      return mProjectReferencesService.GetReferences().Select(r => r.Name);
    }

    /// <summary>
    /// Gets all of the project references.
    /// </summary>
    /// <returns>
    /// Returns the default project references.
    /// </returns>
    public IEnumerable<String> GetDefaultReferenceNames()
    {
      // Default references come from a separate call and are not merged with the current ones.
      return mProjectReferencesService.GetDefaultReferences().Select(r => r.Name);
    }

    /// <summary>
    /// Adds the reference.
    /// </summary>
    /// <param name="referenceName">Name of the reference.</param>
    /// <exception cref="System.ArgumentNullException">referenceName</exception>
    public void AddReference(String referenceName)
    {
      if (String.IsNullOrWhiteSpace(referenceName))
        throw new ArgumentNullException("referenceName");

      // The duplicate check uses the names from the references service and ignores case, so adding
      // "foo" when "Foo" is present changes nothing.
      var existingReferences = GetReferenceNames();

      if (!existingReferences.Contains(referenceName, StringComparer.OrdinalIgnoreCase))
      {
        // The stored array is copied into a list before appending; a null settings value makes the
        // List constructor throw.
        List<String> references = new List<String>(mWorkspaceSettingsService.GetSettingValue<String[]>(ProjectSettingsConsts.ASSEMBLY_REFERENCES));

        references.Add(referenceName);

        // The whole array replaces the stored setting in a single write.
        mWorkspaceSettingsService.SetSettingValue(ProjectSettingsConsts.ASSEMBLY_REFERENCES, references.ToArray());
      }
    }

    /// <summary>
    /// Removes the reference.
    /// </summary>
    /// <param name="referenceName">Name of the reference.</param>
    /// <exception cref="System.ArgumentNullException">referenceName</exception>
    public void RemoveReference(String referenceName)
    {
      if (String.IsNullOrWhiteSpace(referenceName))
        throw new ArgumentNullException("referenceName");

      // Removal checks the stored settings array directly rather than the names from the
      // references service.
      String[] existingReferences = mWorkspaceSettingsService.GetSettingValue<String[]>(ProjectSettingsConsts.ASSEMBLY_REFERENCES);

      if (existingReferences.Contains(referenceName, StringComparer.OrdinalIgnoreCase))
      {
        List<String> references = existingReferences.ToList();

        references.Remove(referenceName);

        // The updated array is written back whole, as when adding.
        mWorkspaceSettingsService.SetSettingValue(ProjectSettingsConsts.ASSEMBLY_REFERENCES, references.ToArray());
      }

    }
    #endregion

    #region Private Fields
    private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
    private readonly IProjectReferencesService mProjectReferencesService;
    #endregion
  }
}
