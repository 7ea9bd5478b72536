/*
 * Keeps a process-wide cache of resources looked up by key, so repeated template selections avoid
 * searching the resource tree again. A key is cached only once a lookup finds it. After that, the
 * first value found is returned for that key whatever control is passed.
 */
#region Namespace

using System.Collections.Generic;
using System.Windows;

#endregion

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Caches the UI resource dictionary.
    /// </summary>
    public static class ResourceCache
    {
        private static readonly Dictionary<string, object> mTemplateResources = new Dictionary<string, object>(10);

        /// <summary>
        /// Gets a cached resource by its name or tries to find it using the control provided.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="resourceName">The resource name to search for.</param>
        /// <returns></returns>
        public static object GetResource(FrameworkElement control, string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }

            if (mTemplateResources.ContainsKey(resourceName))
            {
                return mTemplateResources[resourceName];
            }

            // Without a control, the search starts at the main window, so resources visible only
            // from another element's scope are not found. With no application or main window the
            // result is null.
            control ??= Application.Current?.MainWindow;

            object resource = control?.TryFindResource(resourceName);
            if (resource != null)
            {
                // Misses are not cached, so a missing key is searched again on every call.
                mTemplateResources.Add(resourceName, resource);
            }

            return resource;
        }

        /// <summary>
        /// Gets a cached resource by its name or tries to find it searching in the application.
        /// </summary>
        /// <param name="resourceName">The resource name to search for.</param>
        /// <returns></returns>
        public static object GetResource(string resourceName)
        {
            return GetResource(null, resourceName);
        }
    }
}
