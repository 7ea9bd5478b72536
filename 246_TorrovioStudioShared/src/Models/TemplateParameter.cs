/*
 * A template parameter's settings. Clone is shallow except for FileFilters, which gets its own
 * array copy, so changing a clone's filters leaves the original alone.
 */
using System.ComponentModel;
using System.Diagnostics;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared.Models
{
    [DebuggerDisplay("{Name,nq}")]
    public class TemplateParameter : ICloneable<TemplateParameter>
    {
        #region Properties

        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string? Value { get; set; }
        public bool FileOpenDialog { get; set; }
        public string[] FileFilters { get; set; }
        public bool Refresh { get; set; }
        public bool Raw { get; set; }

        /// <summary>
        /// The initializers make new instances true; DefaultValue only tells serializers and
        /// designers which value counts as the default.
        /// </summary>
        [DefaultValue(true)]
        public bool Required { get; set; } = true;

        [DefaultValue(true)]
        public bool Visible { get; set; } = true;

        #endregion
        #region ICloneable implementation

        public TemplateParameter Clone()
        {
            var clone = (TemplateParameter)MemberwiseClone();
            // A null FileFilters stays null in the clone.
            clone.FileFilters = (string[]?)FileFilters?.Clone();

            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
