/*
 * Decides whether an Object Explorer item is hidden by running a fixed series of checks that each
 * return early, most of them returning false so the item stays shown. It looks up the item's
 * component in the component dictionary. It reads the component's type and palette visibility
 * through the component info service. It then checks container attributes on the item's type and
 * its parent's type, asks the model for the item's category, and finally asks the capabilities
 * service whether the component supports hiding.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.ObjectExplorer.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services
{
   [Service(typeof(IObjectExplorerVisibilityService), ServiceType.DoNotUseInRule, SupportedContainers.DesignerOnly | SupportedContainers.Studio)]
   public class ObjectExplorerVisibilityService : IObjectExplorerVisibilityService
   {
      private readonly IComponentInfoService mComponentInfoService;
      private readonly IComponentDictionaryService mComponentDictionary;
      private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;

      public ObjectExplorerVisibilityService(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary, IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService)
      {
         mComponentInfoService = componentInfoService;
         mComponentDictionary = componentDictionary;
         mObjectExplorerCapabilitiesService = objectExplorerCapabilitiesService;
      }

      /// <summary>
      /// Returns true on an explicit AlwaysHide, or when every earlier check falls through and the
      /// item is a leaf whose component supports the HideShow feature.
      /// </summary>
      public bool ShouldHide(ObjectExplorerModel model, ObjectExplorerItemModel itemModel)
      {
         // Null arguments throw rather than defaulting to shown.
         if (model == null)
         {
            throw new ArgumentNullException("model");
         }

         if (itemModel == null)
         {
            throw new ArgumentNullException("itemModel");
         }

         if (ComponentIdentity.IsNullOrEmpty(itemModel.ComponentId))
         {
            // This is a category: always show.
            return false;
         }

         // The type resolved from this component drives both the IDesignComponent test and the
         // container attribute test below.
         IComponent component = mComponentDictionary.Get(itemModel.ComponentId, true);
         Type componentType = mComponentInfoService.GetComponentType(component);

         // IDesignComponents are only present so that we can handle conversions.
         if (typeof(IDesignComponent).IsAssignableFrom(componentType))
         {
            return false;
         }

         PaletteVisibility paletteVisibility = mComponentInfoService.GetPropertyValue<PaletteVisibility>(component, "PaletteVisibility");
         // Palette visibility values other than these two fall through to the remaining checks.
         switch (paletteVisibility)
         {
            case PaletteVisibility.AlwaysHide:
               return true;
            case PaletteVisibility.AlwaysShow:
               return false;
         }

         // Key components are always invisible.
         if (mComponentInfoService.IsUseKeys(component))
         {
            return false;
         }

         // Show containers, find them in the tabs.
         ObjectExplorerContainerAttribute container = componentType.GetCustomAttribute<ObjectExplorerContainerAttribute>(true);
         // The attribute is read with inheritance, so a container base type also keeps derived
         // components shown. An attribute with IsContainer false does not stop the checks.
         if (container != null && container.IsContainer)
         {
            return false;
         }

         // If the parent is a collection of containers, treat the children of the collection as containers.
         if (itemModel.Parent != null && !ComponentIdentity.IsNullOrEmpty(itemModel.Parent.ComponentId))
         {
            // This check is skipped for a root item, or when the parent's ComponentId is empty, as
            // it is for a category.
            Type parentComponentType = mComponentInfoService.GetComponentType(itemModel.Parent.ComponentId);
            container = parentComponentType.GetCustomAttribute(typeof(ObjectExplorerContainerAttribute), true) as ObjectExplorerContainerAttribute;
            if (container != null && container.ChildrenAreContainers)
            {
               return false;
            }
         }

         // Is this is a category that does not support hidden items?
         ObjectExplorerCategoryModel category = model.FindCategory(itemModel);
         // With no category found, or one that supports hidden items, the final leaf test decides:
         // an item with any child items is always shown.
         if (category != null)
         {
            if (!category.SupportsHiddenItems)
            {
               return false;
            }
         }

         // If this is a leaf element and the control supports hiding, allow it to be hidden
         return itemModel.Items.Count == 0 &&
                mObjectExplorerCapabilitiesService.SupportsFeature(component, ObjectExplorerFeature.HideShow);
      }
   }
}
