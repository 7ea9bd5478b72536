using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared;
using System.Diagnostics;

namespace Torrovio.Studio.Models
{
    /// <summary>Represents an options item.</summary>
    [DebuggerDisplay("{DisplayName,nq}, {Type}")]
    public class OptionsItemModel : ModelBindableBase
    {
        /// <summary>Initializes a new instance of the Torrovio.Studio.Models.OptionsItemModel class.</summary>
        /// <param name="type">The options type.</param>
        /// <param name="displayName">The display name.</param>
        public OptionsItemModel(System.Type type, string displayName)
        {
            // Parameter validation
            if (type == null)
            {
                // Null type is rejected up front, so Type is never null after construction.
                throw new System.ArgumentNullException(nameof(type));
            }

            // Parameter validation
            if (string.IsNullOrWhiteSpace(displayName))
            {
                // A whitespace-only display name also raises ArgumentNullException, not
                // ArgumentException. DisplayName is therefore never blank.
                throw new System.ArgumentNullException(nameof(displayName));
            }

            // Initialize
            this.DisplayName = displayName;
            // Type and DisplayName are fixed from here on. Content is assigned later and stays
            // null until then.
            this.Type = type;
        }

        /// <summary>Gets the display name.</summary>
        /// <value>The display name.</value>
        public string DisplayName { get; }

        /// <summary>Gets the type.</summary>
        /// <value>The type.</value>
        public System.Type Type { get; }

        private IOptionsControl mContent;

        /// <summary>Gets or sets the content.</summary>
        /// <value>The content.</value>
        public IOptionsControl Content
        {
            // Raised: the options dialog shows the selected page, whose control is made after it is selected.
            get => this.mContent;
            set => this.SetProperty(ref this.mContent, value);
        }
    }
}
