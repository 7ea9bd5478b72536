/*
 * Builds the confirmation text shown before a component is deleted by asking the connectable index
 * service which components depend on the component and on each of its descendants.
 * GetDependencyNames looks up one component and drops the host's own name. GetDeletionWarning
 * merges the results of all those lookups into a distinct set, caps how many names are listed,
 * sorts them and wraps them in a yes/no question. An empty string means there is nothing to warn
 * about, so the caller can delete without asking.
 */
using System.ComponentModel;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    internal static class DependencyHelper
    {
        /// <summary>
        /// Most names listed in a warning; past this a single "..." entry stands for the rest.
        /// </summary>
        private const int MAX_DEPENDENCY_WARNING_NAMES = 15;

        /// <summary>
        /// If component has descendants or is depended upon, it is not safe to delete without warning the user.
        /// Returns a warning that lists the names of the components that depend on the component or its descendants, if any.
        /// If Site is null an empty string is returned.
        /// </summary>
        /// <param name="component">the IComponent to generate the warning for, including its descendants</param>
        /// <param name="hostName">the name of the host, which is not listed as a dependent</param>
        /// <param name="connectableIndexService">the service used to get this component's dependents</param>
        /// <returns>A warning message containing a list of dependent component names, or an empty string</returns>
        internal static string GetDeletionWarning(IComponent component, string hostName, IConnectableIndexService connectableIndexService)
        {
            if (component.Site == null)
                return string.Empty;

            // Use a HashSet to collect distinct names.
            var componentNames = new HashSet<string>();

            // Descendants are checked as well, because deleting the component also removes them.
            foreach (var child in HierarchyHelper.GetAllChildren(component))
                componentNames.UnionWith(GetDependencyNames(child, hostName, connectableIndexService));

            componentNames.UnionWith(GetDependencyNames(component, hostName, connectableIndexService));

            if (componentNames.Count == 0)
                return string.Empty;

            // Leaves one slot for the "..." marker, e.g. 20 names gives Min(21, 16) = 16 slots, so
            // 15 names plus "...".
            var sortedNames = new string[Math.Min(componentNames.Count + 1, MAX_DEPENDENCY_WARNING_NAMES + 1)];

            if (componentNames.Count > MAX_DEPENDENCY_WARNING_NAMES)
            {
                // Which 15 names are kept follows the set's enumeration order, not alphabetical
                // order, because sorting happens only after truncation.
                componentNames.CopyTo(sortedNames, 0, MAX_DEPENDENCY_WARNING_NAMES);
                sortedNames[MAX_DEPENDENCY_WARNING_NAMES] = "...";
            }
            else
            {
                // With 15 or fewer names the pre-sized array is replaced by one sized exactly to
                // the set, so no empty slot is sorted or joined.
                sortedNames = [.. componentNames];
            }

            // The "..." marker is sorted along with the names, so it need not end up last.
            Array.Sort(sortedNames, StringComparer.InvariantCulture);

            return $"Deleting '{component.Site.Name}' will break the following automation(s):\r\n\r\n{string.Join(Environment.NewLine, sortedNames)}\r\n\r\nDo you wish to continue?";
        }

        // Names are sorted by the caller.
        private static string[] GetDependencyNames(IComponent component, string hostName, IConnectableIndexService connectableIndexService)
        {
            // A component without a unique id cannot be looked up in the index, so it adds no
            // names.
            ComponentIdentity unqiueID = ExtendedProperty.GetUniqueId(component);
            if (unqiueID == null)
                return [];

            string[] dependencyNames = connectableIndexService.GetDependantComponentNames(unqiueID);

            if (dependencyNames is null || dependencyNames.Length == 0)
                return [];

            // The only dependent is the host itself.
            if (dependencyNames.Length == 1 && dependencyNames[0] == hostName)
                return [];

            var dependencyNamesList = new List<string>();

            for (int i = 0; i < dependencyNames.Length; i++)
            {
                if (dependencyNames[i] == hostName)
                    continue;

                dependencyNamesList.Add(dependencyNames[i]);
            }

            return [.. dependencyNamesList];
        }
    }
}
