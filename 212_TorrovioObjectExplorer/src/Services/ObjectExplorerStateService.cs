/*
 * Remembers which explorer items are expanded and reapplies that state to a later model. Save
 * rebuilds State from scratch by walking every item reachable through Items from the categories.
 * It keys categories by Name and all other items by their ComponentId text. Restore walks a model
 * the same way and copies IsExpanded from the first entry with a matching key. State persists
 * between calls, so Restore only has something to apply after a Save.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.ObjectExplorer.Models;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.ObjectExplorer.Services
{
   public class ObjectExplorerStateService : IObjectExplorerStateService
   {
      public ICollection<ObjectExplorerComponentStateModel> State { get; } =
         new List<ObjectExplorerComponentStateModel>();

      public void Save(ObjectExplorerModel model)
      {
         if (model == null)
         {
            throw new global::System.ArgumentNullException("model");
         }

         // Cleared first so entries from a previous model never linger.
         State.Clear();

         IEnumerable<ObjectExplorerItemModel> categories = model.Categories;
         foreach (ObjectExplorerItemModel item in categories.Flatten(i => i.Items))
         {
            if (item is ObjectExplorerCategoryModel)
            {
               State.Add(new ObjectExplorerComponentStateModel
               {
                  Name = item.Name,
                  IsExpanded = item.IsExpanded
               });
            }
            else
            {
               State.Add(new ObjectExplorerComponentStateModel
               {
                  Name = item.ComponentId.ToString(),
                  IsExpanded = item.IsExpanded
               });
            }
         }
      }

      public void Restore(ObjectExplorerModel model)
      {
         if (model == null)
         {
            throw new global::System.ArgumentNullException("model");
         }

         IEnumerable<ObjectExplorerItemModel> categories = model.Categories;
         foreach (ObjectExplorerItemModel item in categories.Flatten(i => i.Items))
         {
            // Keys must be built exactly as Save builds them. An item with no saved entry, such as
            // a component added since the last Save, keeps its current expansion.
            string name = item is ObjectExplorerCategoryModel ? item.Name : item.ComponentId.ToString();

            // This is a linear search for each item, and when keys repeat the first saved entry
            // wins.
            ObjectExplorerComponentStateModel state = State.FirstOrDefault(s => s.Name == name);
            if (state != null)
            {
               item.IsExpanded = state.IsExpanded;
            }
         }
      }
   }
}
