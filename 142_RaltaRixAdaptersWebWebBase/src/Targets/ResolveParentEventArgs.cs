/*
 * Event data pairing a fixed HTML element target with a ParentTarget that event handlers may
 * assign.
 */
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    public class ResolveParentEventArgs : System.EventArgs
    {
        public IHtmlElementTarget Target { get; private set;}
        /// <summary>
        /// Stays null unless a handler sets it.
        /// </summary>
        public ITarget ParentTarget{get;set;}
        public ResolveParentEventArgs(IHtmlElementTarget target)
        {
            this.Target=target;
        }
    }
}
