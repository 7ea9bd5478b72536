using System;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    /// <summary>
    /// The control of a list applet of a Siebel Open UI view. The view target offers it the list applets of the
    /// current view (SiebelOpenUIViewTarget.GetTargets); it attaches to a <see cref="SiebelOpenUIListTarget"/>.
    /// </summary>
    public class SiebelList : WebControl
    {
        protected override Type GetAllowedTargetType()
        {
            return typeof(SiebelOpenUIListTarget);
        }
    }
}
