/*
 * Adds image presentation members to the common element contract, with the source held as a Uri
 * and the alignment as an ImageAlignment value; of these, only UseMap is read-only.
 */
using System;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML image element target.
    /// </summary>
    public interface IHtmlImageElementTarget : IHtmlElementTarget
    {
        string AlternateText { get; set; }

        Uri Source { get; set; }

        ImageAlignment Alignment { get; set; }

        int HorizontalSpace { get; set; }

        int VerticalSpace { get; set; }

        string UseMap { get; }
    }
}
