/*
 * Serializable description of a template and its items, with derived views that pick out a main
 * item and the remaining items. Path is kept in memory but never written to JSON. Clone copies the
 * template and gives the copy its own list of cloned items.
 */
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared.Models
{
    [DebuggerDisplay("{Name,nq}, {Type}, Count = {Items.Count}")]
    public class TemplateModel : ICloneable<TemplateModel>
    {
        #region Properties

        public string Id { get; set; }
        public string Version { get; set; } = "1.0";
        public TemplateType Type { get; set; }
        public string Name { get; set; }
        public string TargetName { get; set; }
        public string Description { get; set; }
        public bool Default { get; set; }
        public List<TemplateItemModel> Items { get; private set; } = [];

        private string? mPath;
        /// <summary>
        /// Reading Path before it is set returns null, despite the non-nullable type.
        /// </summary>
        public string Path
        {
            [DebuggerStepThrough]
            get => mPath!;
            set => mPath = value;
        }

        [JsonIgnore]
        public string? OriginalFilePath { get; set; }

        [JsonIgnore]
        public List<TemplateItemModel> SecondaryItems
        {
            // Builds a new list on every read, so adding to it does not change Items.
            get => [.. Items.Where(i => !i.Main)];
        }

        [JsonIgnore]
        public TemplateItemModel MainItem
        {
            // An item flagged Main wins; otherwise a lone item counts as the main item. With
            // several unflagged items, or none at all, the result is null.
            get
            {
                var primaryItem = Items.FirstOrDefault(i => i.Main);

                if (primaryItem is null && Items.Count == 1)
                {
                    primaryItem = Items[0];
                }

                return primaryItem!;
            }
        }

        /// <summary>
        /// Falls back to the enum's default value when there is no main item.
        /// </summary>
        public TemplateItemType MainItemType => MainItem?.Type ?? default;

        #endregion
        #region Methods

        /// <summary>
        /// Json.NET finds this method by its naming convention before writing Path; returning false
        /// always leaves Path out.
        /// </summary>
        public bool ShouldSerializePath()
        {
            return false;
        }

        #endregion
        #region ICloneable implementation

        /// <summary>
        /// MemberwiseClone shares every reference, so Items is replaced with a new list of the
        /// items' clones; all other members stay shared.
        /// </summary>
        public TemplateModel Clone()
        {
            var clone = (TemplateModel)MemberwiseClone();

            clone.Items = [.. Items.Select(i => i.Clone())];

            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
