using System;

namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// Categories of the common types the pick type window shows.
    /// </summary>
    [Flags]
    public enum CommonTypeCategoryFilter
    {
        None = 0,
        Custom = 1,
        All = ~0
    }

    /// <summary>
    /// What the pick type window offers: the implementers of <see cref="FilterType"/> where it is set, else the
    /// common types of <see cref="CategoryFilter"/>.
    /// </summary>
    public class PickTypeFilterModel
    {
        public Type FilterType { get; set; }

        public CommonTypeCategoryFilter CategoryFilter { get; set; } = CommonTypeCategoryFilter.All;

        public bool ShowAllTypes { get; set; } = true;
    }
}
