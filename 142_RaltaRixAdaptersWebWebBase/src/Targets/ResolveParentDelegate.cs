using System;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Delegate that can be used to resolve the parent of a newly created browser
    /// based on application specific logic (say some navigation id)
    /// </summary>
    public delegate void ResolveParentDelegate(Object sender, ResolveParentEventArgs args);
}
