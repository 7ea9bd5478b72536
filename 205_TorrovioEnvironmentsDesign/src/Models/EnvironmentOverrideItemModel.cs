/*
 * Holds one environment override as a bindable row: the wrapped EnvironmentOverride supplies the
 * property name and value text, while the other properties record which component, parent design
 * component and environment it belongs to. Each settable property except
 * ParentDesignComponentIdentity raises a change notification through RaisePropertyChanged, so
 * bound views refresh on assignment. DisplayName and Value are computed on every read from
 * EnvironmentOverride, so it must be assigned before either is read. CompareTo orders items by
 * names for display, while Equals matches them by identities.
 */
using System;
using Torrovio.Core;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.ViewModels;
using RaltaRix.Design;

namespace Torrovio.Environments.Design.Models
{
    /// <summary>
    /// Model class for property overrides
    /// </summary>
    public class EnvironmentOverrideItemModel : ModelBindableBase, IComparable<EnvironmentOverrideItemModel>, IEquatable<EnvironmentOverrideItemModel>
    {
        /// <summary>
        /// Backing field for the wrapped override; DisplayName, Value and Equals all read through
        /// it.
        /// </summary>
        private EnvironmentOverride mEnvironmentOverride;

        /// <summary>
        /// The <see cref="EnvironmentOverride"/> object representing the parameters used to apply the override
        /// </summary>
        public EnvironmentOverride EnvironmentOverride
        {
            get => mEnvironmentOverride;
            set
            {
                mEnvironmentOverride = value;
                RaisePropertyChanged(nameof(EnvironmentOverride));
            }
        }

        private string mComponentName;

        /// <summary>
        /// The name of the UI component
        /// </summary>
        public string ComponentName
        {
            get => mComponentName;
            set
            {
                mComponentName = value;
                RaisePropertyChanged(nameof(ComponentName));
                // DisplayName is built from ComponentName, so its notification is raised too;
                // otherwise a bound display name would keep showing the old text.
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Display name for the Override - this is the component name + property name
        /// </summary>
        public string DisplayName => ComponentName + "." + EnvironmentOverride.PropertyName;

        /// <summary>
        /// Component identity of the parent design component
        /// </summary>
        public ComponentIdentity ParentDesignComponentIdentity { get; set; }

        /// <summary>
        /// This name is used for ordering in CompareTo, while ParentDesignComponentIdentity is what
        /// Equals uses.
        /// </summary>
        private string mParentDesignComponentName;

        /// <summary>
        /// The name of the parent design component
        /// </summary>
        public string ParentDesignComponentName
        {
            get => mParentDesignComponentName;
            set
            {
                mParentDesignComponentName = value;
                RaisePropertyChanged(nameof(ParentDesignComponentName));
            }
        }

        /// <summary>
        /// Text value of the override
        /// </summary>
        public string Value => EnvironmentOverride.ValueText;

        /// <summary>
        /// Stored separately from EnvironmentOverride; Equals and the final CompareTo step both use
        /// this value.
        /// </summary>
        private ComponentIdentity mEnvironmentId;

        /// <summary>
        /// Component identity of the Environment the override should be applied to
        /// </summary>
        public ComponentIdentity EnvironmentId
        {
            get => mEnvironmentId;
            set
            {
                mEnvironmentId = value;
                RaisePropertyChanged(nameof(EnvironmentId));
            }
        }

        private string mEnvironmentName;

        /// <summary>
        /// The Environment name the override should be applied to
        /// </summary>
        public string EnvironmentName
        {
            get => mEnvironmentName;
            set
            {
                mEnvironmentName = value;
                RaisePropertyChanged(nameof(EnvironmentName));
            }
        }

        private KnownFileType mParentDesignComponentFileType;

        /// <summary>
        /// The File type of the parent design component (UI Element, Data Model, Resource etc)
        /// </summary>
        public KnownFileType ParentDesignComponentFileType
        {
            get => mParentDesignComponentFileType;
            set
            {
                mParentDesignComponentFileType = value;
                RaisePropertyChanged(nameof(ParentDesignComponentFileType));
            }
        }

        private bool mIsSensitive;

        /// <summary>
        /// Whether the target property allows sensitive (secret) data
        /// </summary>
        public bool IsSensitive
        {
            get => mIsSensitive;
            set
            {
                mIsSensitive = value;
                RaisePropertyChanged(nameof(IsSensitive));
            }
        }

        /// <summary>
        /// Implements CompareTo method from <see cref="IComparable{T}"/>
        /// </summary>
        /// <param name="other"><see cref="EnvironmentOverrideItemModel"/></param>
        public int CompareTo(EnvironmentOverrideItemModel other)
        {
            // A null other yields 0, so it sorts as equal to this item instead of causing an
            // exception.
            if (other == null) return 0;
            //compares the component property name and if they're the same, the parent design component, and if they're the same, the Environment Unique Identifier name
            var result = string.Compare(DisplayName, other.DisplayName, StringComparison.Ordinal);
            // Ordinal comparison goes by character code, so for example "Grid.Width" sorts before
            // "btn.Text" because 'G' precedes 'b'.
            if (result != 0)
            {
                return result;
            }

            // Only reached on a tie: two "Btn.Text" overrides are then ordered by parent design
            // component name, and after that by environment name.
            result = string.Compare(ParentDesignComponentName, other.ParentDesignComponentName, StringComparison.Ordinal);
            if (result != 0)
            {
                return result;
            }

            result = string.Compare(EnvironmentName, other.EnvironmentName, StringComparison.Ordinal);
            if (result != 0)
            {
                return result;
            }

            // The last tiebreak compares the string form of each EnvironmentId; interpolation
            // turns a null identity into an empty string, which sorts first.
            return string.Compare($"{EnvironmentId}", $"{other.EnvironmentId}", StringComparison.Ordinal);
        }

        /// <summary>
        /// Implements Equals from <see cref="IEquatable{T}"/>
        /// </summary>
        public bool Equals(EnvironmentOverrideItemModel other)
        {
            if (other == null) return false;
            // Equality uses identities, not names or value text, so changing ComponentName or
            // EnvironmentName does not affect it; these keys differ from those CompareTo uses.
            // Both sides need a non-null EnvironmentOverride.
            return EnvironmentOverride.ComponentId == other.EnvironmentOverride.ComponentId &&
                   EnvironmentOverride.PropertyName == other.EnvironmentOverride.PropertyName &&
                   ParentDesignComponentIdentity == other.ParentDesignComponentIdentity &&
                   EnvironmentId == other.EnvironmentId;

        }
    }
}
