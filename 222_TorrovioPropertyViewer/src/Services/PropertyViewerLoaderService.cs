/*
 * Builds a new viewer model for a root component by asking the hierarchy helper which components
 * the property viewer may show. The root is added first if allowed, then every child from
 * GetAllChildren that passes the same check; hiding the root does not hide its children.
 */
using System;
using System.Linq;
using System.Windows;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.PropertyViewer.Models;

namespace Torrovio.PropertyViewer.Services
{
    [Service(typeof(IPropertyViewerLoaderService), ServiceType.Singleton, SupportedContainers.Layout)]
    public class PropertyViewerLoaderService : IPropertyViewerLoaderService
    {
        private readonly IHierarchyHelperService mHierarchyHelperService;

        /// <summary>
        /// Initializes a new instance of the PropertyViewerLoaderService class.
        /// </summary>
        public PropertyViewerLoaderService(IHierarchyHelperService hierarchyHelperService)
        {
            mHierarchyHelperService = hierarchyHelperService;
        }

        /// <summary>
        /// Gets a collection of models from the components within the hierarchy.
        /// </summary>
        public PropertyViewerData GetModel(System.ComponentModel.IComponent component)
        {
            // Null is rejected before the hierarchy helper sees it.
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // A new model is built on every call, so two calls never return the same collection.
            var model = new PropertyViewerData();
            if (mHierarchyHelperService.CanShow(component, ShowType.PropertyViewer))
            {
                model.Components.Add(new PropertyViewerItemModel()
                {
                    Component = component
                });
            }

            var children = mHierarchyHelperService.GetAllChildren(component);
            foreach (var child in children)
            {
                // Children filtered out here are skipped individually; the loop continues with the
                // rest.
                if (!mHierarchyHelperService.CanShow(child, ShowType.PropertyViewer))
                {
                    continue;
                }

                model.Components.Add(new PropertyViewerItemModel()
                {
                    Component = child
                });
            }

            return model;
        }
    }
}
