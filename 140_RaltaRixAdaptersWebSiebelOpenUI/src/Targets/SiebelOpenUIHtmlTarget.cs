/*
 * Common base for Open UI element targets that each talk to one typed virtual interface.
 * Initialize keeps the object id as an ObjectUri and picks the first supplied virtual control that
 * implements T. Both fields are set before base initialization runs, and subclasses pass them on
 * every interface call.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Targets
{
    public class SiebelOpenUIHtmlTarget<T> : VirtualHtmlElementTarget   
    {
        protected T mVirtualInterface;
        protected ObjectUri mObjectUri;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mObjectUri = new ObjectUri(uri.ObjectId);
            foreach (var virtualControl in virtualControls)
            {
                // Only the first match is kept; if no control implements T, mVirtualInterface
                // keeps its default value, which is null for reference types.
                if (virtualControl is T)
                {
                    mVirtualInterface = (T)virtualControl;
                    break;
                }
            }
            base.Initialize(uri, virtualControls, container);
        }
    }
}
