/*
 * Defines the root of a captured control tree and a Json.NET converter that writes it. WriteJson
 * builds a JObject by hand, and SerializeControlModel walks each control recursively, using
 * FilterMetadata to strip noisy metadata keys. For Web applications only, long runs of li, tr or
 * same-class div children are cut down to a few samples. The true count is then recorded as
 * TableRowCount in the written metadata. ReadJson does no filtering, so reading back written JSON
 * yields the trimmed tree, not the one that was captured.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RaltaRix.Models.Application
{
    /// <summary>
    /// Represents an application form model.
    /// </summary>
    public class ApplicationModel : IApplicationControlModel
    {
        /// <summary>
        /// Gets or sets the automation application name.
        /// </summary>
        public string ApplicationName { get; set; }
        
        /// <summary>
        /// Gets or sets the technology used by the automation application.
        /// </summary>
        public string Technology { get; set; }
        /// <summary>
        /// Gets or sets the list of top-level control models in the application.
        /// </summary>
        public List<ControlModel> TopLevelContainers { get; set; } = new List<ControlModel>();
        /// <summary>
        /// Gets the list of top-level control models in the application.
        /// </summary>
        public List<ControlModel> GetChildren() => TopLevelContainers;
    }

    /// <summary>
    /// JSON converter for <see cref="ApplicationModel"/> that ensures only the top 5 <c>li</c> and 
    /// <c>tr</c> child control models are serialized.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ApplicationModelJsonConverter : JsonConverter<ApplicationModel>, ISerializerConverter
    {
        /// <summary>
        /// Once a tag count passes the threshold, this many li or tr children are kept.
        /// </summary>
        private const int MAX_NUMBER_OF_WELL_KNOWN_TAG_ELEMENTS = 5;
        /// <summary>
        /// li or tr children are trimmed only when their count exceeds 25. For divs, the same value
        /// is a reach-or-exceed bound that applies to the parent's child count, the div count and
        /// the largest class group.
        /// </summary>
        private const int WELL_KNOWN_TAG_THRESHOLD = 25;
        /// <summary>
        /// This many divs of the dominant class are kept when a div parent is trimmed; children of
        /// other tags or classes are never dropped.
        /// </summary>
        private const int MAX_NUMBER_OF_DIVS_WITH_SAME_CLASS = 25;

        /// <inheritdoc cref="ISerializerConverter.ReadJson" />
        public override ApplicationModel ReadJson(JsonReader reader, Type objectType, ApplicationModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The incoming object is buffered and populated into a fresh model, so existingValue
            // is always ignored. Lists that were trimmed on write come back trimmed.
            JObject value = JObject.Load(reader);
            ApplicationModel model = new ApplicationModel();
            serializer.Populate(value.CreateReader(), model);
            return model;
        }

        /// <inheritdoc cref="ISerializerConverter.WriteJson" />
        public override void WriteJson(JsonWriter writer, ApplicationModel value, JsonSerializer serializer)
        {
            // A null model is written as a JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // The case-insensitive Web check is made once here and passed down the recursion.
            // Trimming therefore applies at every depth for Web applications and never for other
            // technologies.
            bool isWebTechnology = string.Equals(value.Technology, TechnologyConsts.WEB, StringComparison.OrdinalIgnoreCase);

            JObject jObject = new JObject();

            if (value.ApplicationName != null)
                jObject["ApplicationName"] = value.ApplicationName;

            if (value.Technology != null)
                jObject["Technology"] = value.Technology;

            // A null or empty container list produces no TopLevelContainers property at all,
            // rather than an empty array.
            if (value.TopLevelContainers != null && value.TopLevelContainers.Count > 0)
            {
                JArray topLevelContainersArray = new JArray();
                foreach (ControlModel child in value.TopLevelContainers)
                {
                    topLevelContainersArray.Add(SerializeControlModel(child, isWebTechnology));
                }
                jObject["TopLevelContainers"] = topLevelContainersArray;
            }

            jObject.WriteTo(writer);
        }

        /// <summary>
        /// Builds one control's JSON, decides which of its children to keep, then recurses into
        /// them; a null control yields null.
        /// </summary>
        private JObject SerializeControlModel(ControlModel control, bool isWebTechnology)
        {
            if (control == null)
                return null;

            JObject jControl = new JObject();

            if (control.ControlId != null)
                jControl["ControlId"] = control.ControlId;

            if (control.ControlType != null)
                jControl["ControlType"] = control.ControlType;

            // ElementReferenceId is a value type, so it is always written, even when it is zero.
            jControl["ElementReferenceId"] = control.ElementReferenceId;

            // Serialize metadata, excluding technology-specific properties for performance
            Dictionary<string, object> filteredMetadata = FilterMetadata(control.Metadata, control.ControlType);
            // This defaults to every child. The branches below may swap in a trimmed copy, but
            // control.ChildControls itself is never modified.
            List<ControlModel> childControlsToSerialize = control.ChildControls;

            // Filter table rows for web technology when there are many <li> or <tr> child controls
            if (isWebTechnology && control.ChildControls != null && control.ChildControls.Count > 0)
            {
                // Null children and children without a TagName are left out of this list, so they
                // never count toward the li or tr totals.
                List<string> tagNamesList = control?.ChildControls?
                    .Where(c => c != null)
                    .Select(c => c.GetMetadataValue<string>("TagName"))
                    .Where(t => !string.IsNullOrEmpty(t)).ToList();

                int liCount = tagNamesList.Count(t => string.Equals(t, "li", StringComparison.OrdinalIgnoreCase));
                int trCount = tagNamesList.Count(t => string.Equals(t, "tr", StringComparison.OrdinalIgnoreCase));

                // li takes precedence: when a parent has both li and tr children, only the li
                // children are counted and trimmed, and the tr children pass through untouched.
                if (liCount > 0)
                {
                    // Example: 40 li children and 3 span children exceed 25, so the first 5 li and
                    // all 3 spans are kept in their original order. With exactly 25 li, nothing is
                    // trimmed.
                    if (liCount > WELL_KNOWN_TAG_THRESHOLD)
                        childControlsToSerialize = FilterKnownTagControlModels(control.ChildControls, "li");

                    // TableRowCount holds the full count rather than the number kept, and it is
                    // set even when no trimming happened. FilterMetadata returns a new dictionary,
                    // so this never alters the control's own metadata.
                    filteredMetadata["TableRowCount"] = liCount;
                }
                else if (trCount > 0)
                {
                    if (trCount > WELL_KNOWN_TAG_THRESHOLD)
                        childControlsToSerialize = FilterKnownTagControlModels(control.ChildControls, "tr");

                    filteredMetadata["TableRowCount"] = trCount;
                }
                else
                {
                    // In the case of a div container whose number of child divs reaches the threshold (25)
                    // this usually indicates that the div represents a table, so we keep at most 25 child divs sharing the most common class
                    string controlTagName = control.GetMetadataValue<string>("TagName");
                    // The parent's total child count, including non-div children, is checked
                    // first, before any div classes are examined.
                    if (string.Equals(controlTagName, "div", StringComparison.OrdinalIgnoreCase) && control.ChildControls.Count >= WELL_KNOWN_TAG_THRESHOLD)
                    {
                        // Divs without a class are grouped under the empty string, so unclassed
                        // divs can form the dominant group.
                        List<string> divClassList = control?.ChildControls?
                            .Where(c => c != null && string.Equals(c.GetMetadataValue<string>("TagName"), "div", StringComparison.OrdinalIgnoreCase))
                            .Select(c => c.GetMetadataValue<string>("class") ?? string.Empty).ToList();

                        if (divClassList.Count >= WELL_KNOWN_TAG_THRESHOLD)
                        {
                            // The largest class group is chosen. On a tie, the class met first
                            // wins, because OrderByDescending keeps equal groups in their original
                            // order.
                            IGrouping<string, string> divClassGroup = divClassList.GroupBy(c => c).OrderByDescending(g => g.Count()).FirstOrDefault();
                            if (divClassGroup != null && divClassGroup.Count() >= WELL_KNOWN_TAG_THRESHOLD)
                            {
                                string targetClassName = divClassGroup.Key;

                                List<ControlModel> filteredChildControls = new List<ControlModel>();
                                int targetClassCount = 0;
                                int divTableRowCount = 0;

                                // Example: a div parent with 30 divs of class row and 4 of class
                                // header keeps 25 row divs and all 4 header divs, and
                                // TableRowCount becomes 30.
                                foreach (ControlModel childControl in control.ChildControls)
                                {
                                    string childTagName = childControl.GetMetadataValue<string>("TagName");
                                    if (string.Equals(childTagName, "div", StringComparison.OrdinalIgnoreCase))
                                    {
                                        string childClass = childControl.GetMetadataValue<string>("class") ?? string.Empty;
                                        if (childClass == targetClassName)
                                        {
                                            divTableRowCount++;
                                            if (targetClassCount < MAX_NUMBER_OF_DIVS_WITH_SAME_CLASS)
                                            {
                                                filteredChildControls.Add(childControl);
                                                targetClassCount++;
                                            }
                                        }
                                        else
                                        {
                                            filteredChildControls.Add(childControl);
                                        }
                                    }
                                    else
                                    {
                                        filteredChildControls.Add(childControl);
                                    }
                                }

                                childControlsToSerialize = filteredChildControls;
                                filteredMetadata["TableRowCount"] = divTableRowCount;
                            }
                        }
                    }
                }
            }

            // Metadata is always written, as an empty object when the control has none.
            jControl["Metadata"] = JObject.FromObject(filteredMetadata);

            // Serialize child controls recursively
            if (childControlsToSerialize != null && childControlsToSerialize.Count > 0)
            {
                JArray childArray = new JArray();
                foreach (ControlModel child in childControlsToSerialize)
                {
                    childArray.Add(SerializeControlModel(child, isWebTechnology));
                }
                jControl["ChildControls"] = childArray;
            }

            return jControl;
        }

        /// <summary>
        /// Keys dropped from every control's metadata; matching ignores case.
        /// </summary>
        private static readonly HashSet<string> mAlwaysExcludedKeys = new HashSet<string>(
            StringComparer.OrdinalIgnoreCase)
        {
            "WindowHandle", "BoundingRectangle", "Uri",
            "lang", "style", "bgcolor", "width", "face", "color", "size"
        };

        /// <summary>
        /// Keys dropped only when the control's type is listed in mExclusionControlTypes.
        /// </summary>
        private static readonly HashSet<string> mConditionallyExcludedKeys = new HashSet<string>(
            StringComparer.OrdinalIgnoreCase)
        {
            "Items", "Nodes"
        };

        private static readonly HashSet<string> mExclusionControlTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ListView", "ListBox", "TreeView", "ComboBox", "CheckedListBox"
        };

        /// <summary>
        /// Copies metadata minus the excluded keys into a new dictionary. Null or empty input still
        /// yields a new empty dictionary, which SerializeControlModel may then add TableRowCount
        /// to.
        /// </summary>
        private Dictionary<string, object> FilterMetadata(Dictionary<string, object> metadata, string controlType)
        {
            if (metadata == null || metadata.Count == 0)
                return new Dictionary<string, object>();

            Dictionary<string, object> filtered = new Dictionary<string, object>();

            // A null or empty control type never triggers the conditional exclusions.
            bool conditionalExcludedControlType = !string.IsNullOrEmpty(controlType) && mExclusionControlTypes.Contains(controlType);

            foreach (KeyValuePair<string, object> kvp in metadata)
            {
                string key = kvp.Key;

                if (mAlwaysExcludedKeys.Contains(key))
                    continue;

                if (conditionalExcludedControlType && mConditionallyExcludedKeys.Contains(key))
                    continue;

                filtered[key] = kvp.Value;
            }

            return filtered;
        }

        /// <summary>
        /// Keeps every child whose TagName differs from tagName, and only the first five that
        /// match, preserving order.
        /// </summary>
        private List<ControlModel> FilterKnownTagControlModels(List<ControlModel> childControls, string tagName)
        {
            List<ControlModel> filteredChildControls = new List<ControlModel>();

            foreach (ControlModel childControl in childControls)
            {
                string childTagName = childControl.GetMetadataValue<string>("TagName");
                if (string.Equals(childTagName, tagName, StringComparison.OrdinalIgnoreCase))
                {
                    // The matches already kept are recounted on every match, so the first
                    // MAX_NUMBER_OF_WELL_KNOWN_TAG_ELEMENTS matches are kept and later ones are
                    // skipped.
                    if (filteredChildControls.Count(c => string.Equals(c.GetMetadataValue<string>("TagName"), tagName, StringComparison.OrdinalIgnoreCase)) < MAX_NUMBER_OF_WELL_KNOWN_TAG_ELEMENTS)
                        filteredChildControls.Add(childControl);
                }
                else
                {
                    filteredChildControls.Add(childControl);
                }
            }
            return filteredChildControls;
        }
    }
}
