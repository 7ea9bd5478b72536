using System;
using System.Diagnostics;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Options item model
    /// </summary>
    [DebuggerDisplay("{DisplayName,nq}, {Type}")]
    public class OptionsItemModel : ModelBindableBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="displayName"></param>
        public OptionsItemModel(Type type, string displayName)
        {
            // A whitespace-only display name is rejected as well, and it raises
            // ArgumentNullException rather than ArgumentException.
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(displayName)) throw new ArgumentNullException(nameof(displayName));

            // Both values are read-only after construction; only Content can change.
            DisplayName = displayName;
            Type = type;
        }

        /// <summary>
        /// Gets display name
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets type
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets or sets content
        /// </summary>
        public IOptionsControl Content { get; set; }
    }
}
