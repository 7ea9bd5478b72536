/*
 * Template configuration in a custom location, keyed by template item type. The file need not
 * exist, Version is fixed at 1.0, and Items starts empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.Models
{
    [Configuration("TemplateCustomConfig", ConfigurationLocation.Custom, MustExist = false)]
    [DebuggerDisplay("Count = {Items.Count}")]
    public class TemplateCustomConfig
    {
        public System.Version Version { get; } = new System.Version(1, 0);

        public Dictionary<TemplateItemType, TemplateConfigItem> Items { get; } = new Dictionary<TemplateItemType, TemplateConfigItem>();
    }
}
