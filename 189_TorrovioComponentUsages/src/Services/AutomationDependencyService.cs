/*
 * Returns the identities of the workspace automations that list a given design component among
 * their dependencies, that is, the automations that consume it. It scans the workspace index for
 * automation files other than the component's own file. For each one it reads the dependencies
 * from the open designer's in-memory component when a designer is open, or from the file on disk
 * through the component info reader otherwise. Each consuming automation appears once, in the
 * order the index returns the files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Component.Usages.Services
{
  /// <summary>
  /// Provides a list of dependencies for any design component in the loaded workspace.
  /// </summary>
  [ServiceAttribute(typeof(IAutomationDependencyService), ServiceType.Global, SupportedContainers.Studio)]
  public class AutomationDependencyService : IAutomationDependencyService
  {
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileSupportService mFileSupportService;
    private readonly IComponentInfoReader mComponentInfoReader;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IComponentDictionaryService mComponentDictionaryService;

    public AutomationDependencyService(
        IWorkspaceIndexService workspaceIndexService,
        IFileSupportService fileSupportService,
        IComponentInfoReader componentInfoReader,
        IDesignerIndexService designerIndexService,
        IComponentDictionaryService componentDictionaryService)
    {
      mWorkspaceIndexService      = workspaceIndexService;
      mFileSupportService         = fileSupportService;
      mComponentInfoReader        = componentInfoReader;
      mDesignerIndexService       = designerIndexService;
      mComponentDictionaryService = componentDictionaryService;
    }

    public IEnumerable<ComponentIdentity> GetDependencies(ComponentIdentity designCompId)
    {
      // The discard assignment is a throw expression: a null or empty identity raises
      // ArgumentNullException before any workspace scan starts.
      _ = ComponentIdentity.IsNullOrEmpty(designCompId) ? throw new ArgumentNullException(nameof(designCompId)) : 0;

      // Find all files. Interested only in automations
      var files = mWorkspaceIndexService.GetAllFiles()
                                        .Where(f =>
                                               {
                                                 // Keeps automation files only. It drops the file
                                                 // whose id matches the component's own id string,
                                                 // ignoring case, so an automation is never reported
                                                 // as consuming itself.
                                                 var fileType = mFileSupportService.GetFileType(f.Path);
                                                 return (fileType == KnownFileType.Automation) && (string.Compare(f.Id, designCompId.ToString(), StringComparison.OrdinalIgnoreCase) != 0);
                                               });

      // Collect the automations that have the component as dependency (reference edge)
      var consumingAutomations = new List<ComponentIdentity>();
      foreach (var file in files)
      {
        // Skips a file id already collected, so duplicate index entries still yield one result.
        if (consumingAutomations.Contains(new ComponentIdentity(file.Id)))
        {
          continue;
        }
        // For an open designer, the loaded component's dependency list is used, which reflects its
        // current in-memory state rather than what was last written to the file.
        if (mDesignerIndexService.IsDesignerOpen(file.Id))
        {
          var comp = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(file.Id), true);
          var openAutomationDeps = comp.ComponentInfo.Dependencies;
          if (openAutomationDeps.Any(d => d.Id.Equals(designCompId)))
          {
            consumingAutomations.Add(new ComponentIdentity(file.Id));
          }
          // Continue, so an open automation is not checked a second time from its file.
          continue;
        }
        // A closed automation is checked by reading the dependency list from the file at its path.
        var dependencies = mComponentInfoReader.GetDependencies(file.Path);
        if (dependencies.Contains(designCompId))
        {
          consumingAutomations.Add(new ComponentIdentity(file.Id));
        }
      }
      // When nothing references the component, the result is an empty list.
      return consumingAutomations;
    }
  }
}
