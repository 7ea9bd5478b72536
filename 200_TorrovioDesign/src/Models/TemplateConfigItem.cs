/*
 * Holds the settings for one template type: a default name, favorites and save locations. The
 * lists are read-only references that start empty, so they are filled, never replaced.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Models
{
    /// <summary>
    /// The TemplateConfigItem is used to hold all of the json settings
    /// for a specific Template Type
    /// </summary>
    public class TemplateConfigItem
    {
        public string Default { get; set; }

        public List<string> Favorites { get; } = new List<string>();

        public List<string> SaveLocations { get; } = new List<string>();
    }
}
