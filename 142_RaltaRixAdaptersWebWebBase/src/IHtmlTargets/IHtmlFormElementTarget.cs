/*
 * Adds form members to the common element contract: a read-only action Uri, a settable FormMethod
 * and target, and Submit and Reset operations.
 */
using System;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML form element target.
    /// </summary>
    public interface IHtmlFormElementTarget : IHtmlElementTarget
    {
        Uri Action { get; }

        FormMethod Method { get; set; }

        string Target { get; set; }

        void Submit();

        void Reset();
    }
}
