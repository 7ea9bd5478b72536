/*
 * Builds the view models behind the object explorer. It creates a top-level model from a design
 * component's unique id, and item models whose fields come from the component info, image,
 * capabilities, workspace index and matching status services. Category models are found again by
 * CategoryType so that existing ones are reused. GetComponentModel walks the hierarchy helper's
 * children depth-first and splits the items into a primary tree and a flat secondary list, using a
 * caller's predicate. Every item that is built, whichever list it lands in, has its own children
 * walked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.ObjectExplorer.Models;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using System;
using System.ComponentModel;
using Torrovio.Core.UI.Extensions;
using Torrovio.Studio.Shared;
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services
{
	/// <summary>
	/// This service is responsible for creating ObjectExplorerModels.
	/// </summary>
	[Service(typeof(IObjectExplorerModelHelper), ServiceType = ServiceType.Substitutable, SupportedContainers = SupportedContainers.DesignSurface | SupportedContainers.Studio)]
	public class ObjectExplorerModelHelper : IObjectExplorerModelHelper
	{
		/// <summary>
		/// These are set once by the constructor and never replaced. The constructor does no null
		/// checks, so a missing service only fails when a method first uses it.
		/// </summary>
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IHierarchyHelperService mHierarchyHelperService;
		private readonly IImageService mImageService;
		private readonly IMatchingStatusService mMatchingStatusService;
		private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IEnumService mEnumService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectExplorerModelHelper"/> class.
		/// </summary>
		/// <param name="componentInfoService">The component interrogation service.</param>
		/// <param name="hierarchyHelperService">The hierarchy helper service.</param>
		/// <param name="enumService">The enum service.</param>
		/// <param name="imageService">The image service.</param>
		/// <param name="matchingStatusService">The matching status service.</param>
		/// <param name="objectExplorerCapabilitiesService">The capabilities service for the object explorer.</param>
		/// <param name="workspaceIndexService">The workspace index service.</param>
		public ObjectExplorerModelHelper(IComponentInfoService componentInfoService, IHierarchyHelperService hierarchyHelperService, IImageService imageService, IMatchingStatusService matchingStatusService, IEnumService enumService, IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService, IWorkspaceIndexService workspaceIndexService)
		{
			mComponentInfoService = componentInfoService;
			mHierarchyHelperService = hierarchyHelperService;
			mImageService = imageService;
			mMatchingStatusService = matchingStatusService;
			mEnumService = enumService;
			mObjectExplorerCapabilitiesService = objectExplorerCapabilitiesService;
			mWorkspaceIndexService = workspaceIndexService;
		}

		/// <summary>
		/// Creates the object explorer model.
		/// </summary>
		/// <param name="designComponent">The design component.</param>
		/// <param name="fileType">The file type.</param>
		/// <returns>An ObjectExplorerModel.</returns>
		public ObjectExplorerModel CreateModel(IDesignComponent designComponent, KnownFileType fileType)
		{
			if (designComponent == null)
			{
				throw new ArgumentNullException(nameof(designComponent));
			}

			// The bool result is not checked, so the model gets whatever value the out id holds
			// even when no id is found.
			mComponentInfoService.TryGetUniqueId(designComponent, out var id);

			return new ObjectExplorerModel(id, fileType);
		}

		/// <summary>
		/// Creates the object explorer item model.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="component">The component.</param>
		/// <returns>An ObjectExplorerItemModel.</returns>
		public ObjectExplorerItemModel CreateItemModel(ObjectExplorerItemModel parent, IComponent component)
		{
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			// Design components always get past this gate. Any other component must be allowed by
			// CanShow for ShowType.ObjectExplorer, and returning null makes the recursive walk
			// skip it.
			if (!(component is IDesignComponent)
				&& !mHierarchyHelperService.CanShow(component, ShowType.ObjectExplorer))
			{
				return null;
			}

			// id is the key used to find the workspace file, while componentId is the item's own
			// identity and the key for its match count.
			if (!mComponentInfoService.TryGetUniqueId(component, out var id, out var componentId))
			{
				return null;
			}

			// The id is looked up by its string form.
			var fileInfo = mWorkspaceIndexService.GetFileById(id.ToString());
			if (fileInfo == null)
			{
				// Unlike the two null returns above, this throws, so a missing file aborts a whole
				// GetComponentModel walk rather than skipping one item.
				throw new ApplicationException($"Could not find file associated with id: {id}");
			}

			var name = mComponentInfoService.GetAlias(component);

			// Parent is the model passed in. For top-level items built by GetComponentModel, that
			// is the unnamed root placeholder, not null.
			return new ObjectExplorerItemModel(id)
			{
				ComponentId = componentId,
				ComponentType = mComponentInfoService.GetComponentType(component),
				Name = name,
				Image = mImageService.GetComponentImage(component),
				Parent = parent,
				ShowMatchStatus = mObjectExplorerCapabilitiesService.SupportsFeature(component, ObjectExplorerFeature.MatchStatus),
				UseKeys = mComponentInfoService.IsUseKeys(component),
				UseQuery = mComponentInfoService.IsUseQuery(component),
				MatchCount = mMatchingStatusService.GetMatchCount(componentId.ToString())
			};
		}

		/// <summary>
		/// Creates the object explorer category model.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="isDependent">if set to <c>true</c> [is dependent].</param>
		/// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
		/// <returns>An ObjectExplorerCategoryModel.</returns>
		public ObjectExplorerCategoryModel CreateCategoryModel(CategoryType type, bool isDependent, bool isExpanded)
		{
			// A null or blank description falls back to the enum member's name. For example, a
			// type with no description shows its ToString text.
			var description = mEnumService.GetDescription(type);

			// Every category built here has no parent and does not support hidden items. The other
			// overloads start from this one.
			return new ObjectExplorerCategoryModel
			{
				Name = string.IsNullOrWhiteSpace(description) ? type.ToString() : description,
				Type = type,
				IsDependent = isDependent,
				IsExpanded = isExpanded,
				Parent = null,
				SupportsHiddenItems = false
			};
		}

		/// <summary>
		/// Creates the object explorer category model.
		/// </summary>
		/// <param name="designComponentId">The design component identifier.</param>
		/// <param name="type">The type.</param>
		/// <param name="isDependent">if set to <c>true</c> [is dependent].</param>
		/// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
		/// <returns>An ObjectExplorerCategoryModel.</returns>
		public ObjectExplorerCategoryModel CreateCategoryModel(ComponentIdentity designComponentId, CategoryType type, bool isDependent, bool isExpanded)
		{
			// An empty identity is rejected with the same ArgumentNullException as a null one.
			if (ComponentIdentity.IsNullOrEmpty(designComponentId))
			{
				throw new ArgumentNullException(nameof(designComponentId));
			}

			var model = CreateCategoryModel(type, isDependent, isExpanded);
			model.DesignComponentId = designComponentId;
			return model;
		}

		/// <summary>
		/// Creates the object explorer category model.
		/// </summary>
		/// <param name="model">The ObjectExplorerModel.</param>
		/// <param name="type">The type.</param>
		/// <param name="isDependent">if set to <c>true</c> [is dependent].</param>
		/// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
		/// <returns>An ObjectExplorerCategoryModel.</returns>
		public ObjectExplorerCategoryModel CreateCategoryModel(ObjectExplorerModel model, CategoryType type, bool isDependent, bool isExpanded)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			// Null entries are skipped. Cast throws InvalidCastException if a non-null entry is
			// not an ObjectExplorerCategoryModel. The first match by type wins.
			var category = model.Categories
				.Where(c => c != null)
				.Cast<ObjectExplorerCategoryModel>()
				.FirstOrDefault(i => i.Type == type);

			// When a match exists, isDependent and isExpanded are ignored and the existing
			// instance is returned unchanged. A new category is not added to model.Categories,
			// unlike in AddCategoryModel.
			if (category == null)
			{
				category = CreateCategoryModel(type, isDependent, isExpanded);
			}

			return category;
		}

		/// <summary>
		/// Adds the object explorer category model.
		/// </summary>
		/// <param name="model">The object explorer model.</param>
		/// <param name="type">The type.</param>
		/// <returns>An ObjectExplorerCategoryModel.</returns>
		public ObjectExplorerCategoryModel AddCategoryModel(ObjectExplorerModel model, CategoryType type)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			var category = model.Categories
				.Where(c => c != null)
				.Cast<ObjectExplorerCategoryModel>()
				.FirstOrDefault(i => i.Type == type);

			if (category == null)
			{
				// Categories added here are always not dependent and expanded. Because of the
				// lookup above, repeated calls with the same type return one instance and never
				// add a duplicate.
				category = CreateCategoryModel(type, false, true);
				model.Categories.Add(category);
			}

			return category;
		}

		/// <summary>
		/// Generates a model of all the items contained by the component passed in.
		/// </summary>
		/// <param name="component">The Component instance.</param>
		/// <returns>An collection of ObjectExplorerItemModels.</returns>
		public ICollection<ObjectExplorerItemModel> GetComponentModel(IComponent component)
		{
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			ICollection<ObjectExplorerItemModel> secondaryModel;
			// A predicate that accepts every item leaves the secondary list empty, and it is
			// discarded.
			return GetComponentModel(component, (item) => true, out secondaryModel);
		}

		/// <summary>
		/// Generates a model of all the items contained by the component passed in.
		/// </summary>
		/// <param name="component">The Component instance.</param>
		/// <param name="addPredicate">The predicate on whether to add a child into the model.</param>
		/// <param name="secondaryModel">The secondary model.</param>
		/// <returns>An collection of ObjectExplorerItemModels.</returns>
		public ICollection<ObjectExplorerItemModel> GetComponentModel(IComponent component, Func<ObjectExplorerItemModel, bool> addPredicate, out ICollection<ObjectExplorerItemModel> secondaryModel)
		{
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			if (addPredicate == null)
			{
				throw new ArgumentNullException(nameof(addPredicate));
			}

			// special case components that don't want children
			var autoAddChildren = component.GetType().GetCustomAttribute<ObjectExplorerAutoAddChildrenAttribute>();
			if (autoAddChildren is { AddChildren: false })
			{
				// Both outputs are fresh empty lists, so callers never receive null.
				secondaryModel = new List<ObjectExplorerItemModel>();
				return new List<ObjectExplorerItemModel>();
			}

			// These two roots are only containers. Their Items lists become the results, and the
			// roots themselves are not returned.
			var parentModel = new ObjectExplorerItemModel();
			var secondaryModelParent = new ObjectExplorerItemModel();
			GetComponentModelRecursive(parentModel, secondaryModelParent, component, addPredicate);

			// This is a flat list of every rejected item, at any depth.
			secondaryModel = secondaryModelParent.Items;
			return parentModel.Items;
		}

		/// <summary>
		/// Creates an <see cref="ObjectExplorerCategoryModel"/> that indicates how many items are hidden for the category specified.
		/// </summary>
		/// <param name="parent">The category whose items are hidden.</param>
		/// <returns>The <see cref="ObjectExplorerHiddenItemsCountCategoryModel"/> instance.</returns>
		public ObjectExplorerHiddenItemsCountCategoryModel CreateHiddenItemsCountCategoryModel(ObjectExplorerCategoryModel parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			// The display name is fixed text, not taken from the enum service.
			return new ObjectExplorerHiddenItemsCountCategoryModel { Name = "Show hidden items", Parent = parent };
		}

		#region private methods

		/// <summary>
		/// A null addPredicate is treated as accept-all. A null children result ends this branch
		/// quietly.
		/// </summary>
		private void GetComponentModelRecursive(ObjectExplorerItemModel parentModel, ObjectExplorerItemModel secondaryModel, IComponent component, Func<ObjectExplorerItemModel, bool> addPredicate = null)
		{
			var children = mHierarchyHelperService.GetChildren(component);

			if (children == null)
			{
				return;
			}

			foreach (var ic in children)
			{
				var itemModel = CreateItemModel(parentModel, ic);
				if (itemModel == null)
				{
					// Skipping here also skips the walk below, so the children of a component with
					// no model are never visited.
					continue;
				}

				// Accepted items go under the model passed in, and rejected ones go into the flat
				// secondary list. The rejected item still becomes the parent of its own children.
				// For example, with A accepted, its child B rejected and B's child C accepted, the
				// primary list is [A] with A.Items empty, and the secondary list is [B] with
				// B.Items [C] and B.Parent A.
				if (addPredicate == null || addPredicate(itemModel))
				{
					parentModel.Items.Add(itemModel);
				}
				else
				{
					secondaryModel.Items.Add(itemModel);
				}

				// Recursion happens whether the item was accepted or rejected, with itemModel as
				// the new parent.
				GetComponentModelRecursive(itemModel, secondaryModel, ic, addPredicate);
			}
		}

		#endregion private methods
	}
}
