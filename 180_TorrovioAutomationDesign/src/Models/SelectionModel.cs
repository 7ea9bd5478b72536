/*
 * Describes a selectable file or reference entry for binding, with its file type, status and usage
 * flags, and defines how such entries sort. CompareTo ranks self-references first, then items
 * flagged PriorityCompare, then orders the rest by name ignoring case.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using Torrovio.Core;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.Models
{
    [DebuggerDisplay("{Name,nq}, {FileType}")]
    public class SelectionModel : BindableBase, IComparable<SelectionModel>, IPriorityCompareItem
    {
        public ImageSource Image { get; set; }
        public string Path { get; set; }
        public string Status { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsSelfReference { get; set; }
        public KnownFileType FileType { get; set; }
        public string FileTypeName { get; set; }
        public bool IsAdded { get; set; }
        public bool IsUsed { get; set; }
        public bool IsAsset { get; set; }
        public bool PriorityCompare { get; set; }

        public int CompareTo(SelectionModel other)
        {
            // A null other or any null Name compares as equal, before the self-reference and
            // priority rules are applied.
            if (other == null || Name == null || other.Name == null)
                return 0;

            //NOTE: This means, self-reference and priority references should appear first (in this order) and then any other item should appear.
            if (IsSelfReference != other.IsSelfReference)
                return IsSelfReference ? -1 : 1;

            if (PriorityCompare != other.PriorityCompare)
                return PriorityCompare ? -1 : 1;

            // Example: comparing "beta" with "Alpha" gives a positive result, so Alpha sorts
            // first.
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
