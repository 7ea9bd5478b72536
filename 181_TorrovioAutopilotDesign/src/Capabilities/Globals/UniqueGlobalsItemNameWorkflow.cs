/*
 * Produces a name for a new globals item that does not clash with anything in the globals
 * container. GetUniqueName finds the container through the global container id and the component
 * dictionary. It truncates the proposed name to the naming rules' maximum length and checks it
 * against every component's name and alias. A free name is returned as is; otherwise the naming
 * service's CreateName picks one for that container.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Globals;

#pragma warning disable IDE0005 // Using directive is unnecessary.
#pragma warning restore IDE0005 // Using directive is unnecessary.

/// <inheritdoc />
[Service(typeof(IUniqueGlobalsItemNameWorkflow), ServiceType.ReusableWorkflow, ExecuteFor = SupportedContainers.All)]
public class UniqueGlobalsItemNameWorkflow : BaseUniqueItemNameWorkflow, IUniqueGlobalsItemNameWorkflow
{
   private readonly IGlobalContainerHelper mGlobalContainerHelper;
   private readonly IComponentDictionaryService mComponentDictionary;
   private readonly IComponentInfoService mComponentInfoService;
   private readonly INamingRulesService mNamingRulesService;

   /// <inheritdoc />
   public UniqueGlobalsItemNameWorkflow(
      IDIProvider dIProvider,
      INamingService namingService,
      IGlobalContainerHelper globalContainerHelper,
      IComponentDictionaryService componentDictionary,
      IComponentInfoService componentInfoService,
      INamingRulesService namingRulesService)
      : base(dIProvider, namingService)
   {
      mGlobalContainerHelper = globalContainerHelper;
      mComponentDictionary = componentDictionary;
      mComponentInfoService = componentInfoService;
      mNamingRulesService = namingRulesService;
   }

   /// <summary>
   /// Gets a unique name for a globals item.
   /// Searches the globals container's components collection directly so that all
   /// components in the container are checked for collisions.
   /// </summary>
   /// <param name="name">The proposed item name.</param>
   /// <returns>A name unique within the globals container, truncated to MaxNameLength.</returns>
   protected override string GetUniqueName(string name)
   {
      ComponentIdentity globalContainerId = mGlobalContainerHelper.GetGlobalContainerId();
      IDesignComponent globalComponent = mComponentDictionary.Get<IDesignComponent>(globalContainerId);
      // The container comes from the globals component's Site, so every component sited there is
      // checked.
      IContainer globalContainer = globalComponent.Site.Container;

      // Check and truncate the candidate name against the full container.
      if (IsNameAvailable(globalContainer, name, out string candidate))
      {
         return candidate;
      }

      // The original, untruncated name is passed here rather than the candidate.
      return NamingService.CreateName(globalContainer, name);
   }

   /// <summary>
   /// Returns <c>true</c> when <paramref name="name"/> does not collide with the name or alias
   /// of any component already registered in the container. Also sets <paramref name="candidate"/>
   /// to the length-truncated form of <paramref name="name"/>.
   /// </summary>
   private bool IsNameAvailable(IContainer container, string name, out string candidate)
   {
      // Example: with MaxNameLength 10, "CustomerAddress" becomes "CustomerAd", while shorter
      // names are unchanged. The candidate is assigned before the loop, so it is always set.
      candidate = name.Length > mNamingRulesService.MaxNameLength
         ? name.Substring(0, mNamingRulesService.MaxNameLength)
         : name;

      foreach (IComponent component in container.Components)
      {
         // The comparison ignores case, so "Counter" collides with an existing "counter". A
         // component with no name skips only this check.
         if (mComponentInfoService.TryGetName(component, out string componentName)
             && string.Equals(componentName, candidate, StringComparison.OrdinalIgnoreCase))
         {
            return false;
         }

         // Aliases follow the same case-insensitive rule, so a name equal to any alias is also
         // rejected.
         string alias = mComponentInfoService.GetAlias(component);
         if (string.Equals(alias, candidate, StringComparison.OrdinalIgnoreCase))
         {
            return false;
         }
      }

      return true;
   }
}
