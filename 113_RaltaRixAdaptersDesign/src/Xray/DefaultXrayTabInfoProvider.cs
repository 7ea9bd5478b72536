/*
 * Builds the Xray popup text for a ghost: a TorrovioId line, a "Control Id" entry, and entries for
 * the technique that identifies the ghost. RefreshFrameworkPropertyNames fills a per-framework
 * cache of Control Id property names, and GetPopupText reads that cache through
 * GetUniqueIdPopupLine, so the cache must be refreshed before popups are built or the Control Id
 * lines come out null. GetPopupText then chooses relative-position, attribute-path or neighbors
 * entries from the ghost's technique, the forceAttributePath flag and whether an attribute path
 * can be shown.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Xray;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaRix.Adapters.Design.Xray
{
    public class DefaultXrayTabInfoProvider : IXrayTabInfoProvider
    {
        /// <summary>
        /// Maps a framework name to its Control Id property names, split on ';'.
        /// RefreshFrameworkPropertyNames empties and rebuilds it.
        /// </summary>
        public Dictionary<string, string[]> mControlIdTechniquePropertyNamesCache =
            new Dictionary<string, string[]>();

        /// <summary>
        /// Stands in for a ghost whose technique is None, both when choosing entries in
        /// GetPopupText and in IsUnidentifiedOrEmptyAttributePath; subclasses may override it.
        /// </summary>
        public virtual XrayTechniqueEnum DefaultTechnique
        {
            get { return XrayTechniqueEnum.AttributePath; }
        }

        public virtual bool SupportsXrayAttributePath
        {
            get { return true; }
        }

        public virtual void RefreshFrameworkPropertyNames(List<XrayFramework> frameworks)
        {
            // Clearing first drops frameworks absent from the new list. A framework with no
            // "Control Id" technique or an empty property name gets no key, and a repeated
            // framework name keeps the last one seen. Example: "Id;Type" is stored as
            // ["Id","Type"].
            mControlIdTechniquePropertyNamesCache.Clear();
            foreach (XrayFramework xrayFramework in frameworks)
            {
                var controlIdTechnique = xrayFramework.Techniques.Find(technique =>
                    "Control Id".Equals(technique.Name)) as ControlIdTechniqueConfig;
                var propertyNames = controlIdTechnique?.IdentifierPropertyName;
                if (!string.IsNullOrEmpty(propertyNames))
                {
                    mControlIdTechniquePropertyNamesCache[xrayFramework.Name] = propertyNames.Split(';');
                }
            }
        }

        public virtual List<XrayTechniquePopupTextEntry> GetPopupText(Ghost ghost, bool forceAttributePath)
        {
            // The root ghost gets null rather than an empty list.
            if (ghost == Ghost.RootGhost)
            {
                return null;
            }

            List<XrayTechniquePopupTextEntry> descriptionEntries = new List<XrayTechniquePopupTextEntry>
            {
                new XrayTechniquePopupTextEntry
                {
                    Lines =
                        new[]
                        {
                            $"TorrovioId: {ghost.TorrovioId}"
                        }
                }
            };

            // This entry is always added, but its Lines is null when GetUniqueIdPopupLine finds no
            // property names for the ghost's framework.
            descriptionEntries.Add(new XrayTechniquePopupTextEntry
            {
                Header = "Control Id",
                Lines = GetUniqueIdPopupLine(ghost)
            });

            //special behavior because (a) can be used to change the xray technique on the UI for invalid techniques and
            //(b) if forceAttributePath is true then the user is interested in inspecting attribute path details and not the 
            //XrayTechniqueUsed
            if (IsUnidentifiedOrEmptyAttributePath(ghost, forceAttributePath))
            {
                // All three technique entries are listed together, and the method returns before
                // the forceAttributePath check and the technique switch.
                AddRelativePositionEntry(ghost, descriptionEntries);
                AddAttributePathEntry(ghost, descriptionEntries);
                AddNeighborsEntry(ghost, descriptionEntries);
                return descriptionEntries;
            }

            if (forceAttributePath)
            {
                AddAttributePathEntry(ghost, descriptionEntries);
                return descriptionEntries;
            }

            // A technique of None uses DefaultTechnique; a technique with no case in the switch
            // leaves only the first two entries.
            var technique = ghost.XrayTechniqueUsed;
            if (technique == XrayTechniqueEnum.None)
            {
                technique = DefaultTechnique;
            }

            switch (technique)
            {
                case XrayTechniqueEnum.RelativePosition:
                    AddRelativePositionEntry(ghost, descriptionEntries);
                    break;
                case XrayTechniqueEnum.AttributePath:
                    AddAttributePathEntry(ghost, descriptionEntries);
                    break;
                case XrayTechniqueEnum.Neighbors:
                    AddNeighborsEntry(ghost, descriptionEntries);
                    break;
            }

            return descriptionEntries;
        }

        /// <summary>
        /// Returns true for Unidentified ghosts. When the attribute path would be shown (forced,
        /// AttributePath, or None with an AttributePath default), it returns true if the parent has
        /// no graph or the path is null or empty. Otherwise it returns false. Because &amp;&amp;
        /// binds tighter than ||, the None test only applies together with the default check.
        /// </summary>
        private bool IsUnidentifiedOrEmptyAttributePath(Ghost ghost, bool forceAttributePath)
        {
            var techniqueUsed = ghost.XrayTechniqueUsed;
            if (techniqueUsed == XrayTechniqueEnum.Unidentified)
            {
                return true;
            }

            if (forceAttributePath ||
                techniqueUsed == XrayTechniqueEnum.AttributePath ||
                techniqueUsed == XrayTechniqueEnum.None && DefaultTechnique == XrayTechniqueEnum.AttributePath)
            {
                return ghost.Parent?.Graph == null || string.IsNullOrEmpty(ghost.AttributePath);
            }

            return false;
        }

        protected string[] GetUniqueIdPopupLine(Ghost ghost)
        {
            string[] propertyNames;
            // A ghost with no framework name borrows the cached names only when exactly one
            // framework is cached. With zero or several frameworks, or with a name that is not
            // cached, it returns null.
            if (string.IsNullOrEmpty(ghost.FrameworkName) && mControlIdTechniquePropertyNamesCache.Count == 1)
            {
                propertyNames = mControlIdTechniquePropertyNamesCache.First().Value;
            }
            else if (ghost.FrameworkName == null ||
                !mControlIdTechniquePropertyNamesCache.TryGetValue(ghost.FrameworkName, out propertyNames))
            {
                return null;
            }

            // Values split on ';' pair with names by position. If there is no identifier value or
            // the counts differ, the bare names are returned. Example: names ["Id","Type"] with
            // "btn1;Button" give ["Id=btn1","Type=Button"].
            var containerControlIdValues = ghost?.ContainerControlIdentifier?.Value?.Split(';');
            if (containerControlIdValues == null || containerControlIdValues.Length != propertyNames.Length)
            {
                return propertyNames;
            }

            var propertyValues = new string[propertyNames.Length];
            for (var i = 0; i < propertyNames.Length; i++)
            {
                propertyValues[i] = $"{propertyNames[i]}={containerControlIdValues[i]}";
            }

            return propertyValues;
        }

        private void AddRelativePositionEntry(Ghost ghost,
            List<XrayTechniquePopupTextEntry> descriptionEntries)
        {
            if (ghost.Parent == null)
            {
                return;
            }

            // Direction codes 0 to 3 pick the left, right, top or bottom position; any other code
            // yields an "Invalid direction" entry.
            var direction = ghost.RelativePositionDirectionUsed;
            var relativePosition = -1;
            var isValidDirection = true;
            switch (direction)
            {
                case 0:
                    relativePosition = ghost.LeftRelativePosition.Value;
                    break;
                case 1:
                    relativePosition = ghost.RightRelativePosition.Value;
                    break;
                case 2:
                    relativePosition = ghost.TopRelativePosition.Value;
                    break;
                case 3:
                    relativePosition = ghost.BottomRelativePosition.Value;
                    break;
                default:
                    isValidDirection = false;
                    break;
            }

            if (!isValidDirection)
            {
                descriptionEntries.Add(new XrayTechniquePopupTextEntry
                {
                    Header = "Relative Position",
                    Lines = new[]
                    {
                        $"Invalid direction used: {direction}"
                    }
                });
                return;
            }

            // The ghosts one before and one after in the same parent and direction are looked up,
            // and a null result means this ghost is at that end. Example: position 4 looks up 3
            // and 5.
            var beforeGhost = GhostList.GetGhostByRelativePosition(ghost.Parent, direction, relativePosition - 1);
            var beforeGhostStr = beforeGhost == null ? "this control is first" : $"TorrovioId: {beforeGhost.TorrovioId}";
            var afterGhost = GhostList.GetGhostByRelativePosition(ghost.Parent, direction, relativePosition + 1);
            var afterGhostStr = afterGhost == null ? "this control is last" : $"TorrovioId: {afterGhost.TorrovioId}";
            descriptionEntries.Add(new XrayTechniquePopupTextEntry
            {
                Header = "Relative Position",
                Lines = new[]
                {
                    $"Before: " + beforeGhostStr,
                    $"After: " + afterGhostStr,
                    $"LeftRelativePosition: {ghost.LeftRelativePosition.Value}",
                    $"RightRelativePosition: {ghost.RightRelativePosition.Value}",
                    $"TopRelativePosition: {ghost.TopRelativePosition.Value}",
                    $"BottomRelativePosition: {ghost.BottomRelativePosition.Value}"
                }
            });
        }

        private void AddAttributePathEntry(Ghost ghost,
            List<XrayTechniquePopupTextEntry> descriptionEntries)
        {
            // Each attribute path segment becomes one popup line; an empty segment array is
            // replaced by a single placeholder line.
            var model = Graph.GetAttributePathSegments(ghost.AttributePath);
            if (model.Length == 0)
            {
                model = new[] {"<null or empty>"};
            }

            descriptionEntries.Add(new XrayTechniquePopupTextEntry
            {
                Header = "Attribute Path",
                Lines = model
            });
        }

        private void AddNeighborsEntry(Ghost ghost,
            List<XrayTechniquePopupTextEntry> descriptionEntries)
        {
            // Uses the same 0 to 3 direction codes as relative position. The chosen neighbor value
            // is shown as a TorrovioId, and the direction is shown by the name
            // TypeAttributeDirection gives it.
            var neighbor = -1;
            var direction = ghost.NeighborDirectionUsed;
            var isValidDirection = true;
            switch (direction)
            {
                case 0:
                    neighbor = ghost.LeftNeighbor.Value;
                    break;
                case 1:
                    neighbor = ghost.RightNeighbor.Value;
                    break;
                case 2:
                    neighbor = ghost.TopNeighbor.Value;
                    break;
                case 3:
                    neighbor = ghost.BottomNeighbor.Value;
                    break;
                default:
                    isValidDirection = false;
                    break;
            }

            if (!isValidDirection)
            {
                descriptionEntries.Add(new XrayTechniquePopupTextEntry
                {
                    Header = "Neighbors",
                    Lines = new[]
                    {
                        $"Invalid direction used: {direction}"
                    }
                });
                return;
            }

            descriptionEntries.Add(new XrayTechniquePopupTextEntry
            {
                Header = "Neighbors",
                Lines = new[]
                {
                    $"Neighbor: TorrovioId {neighbor}",
                    "Direction: " + TypeAttributeDirection.GetNameOfValue(direction)
                }
            });
        }
    }
}
