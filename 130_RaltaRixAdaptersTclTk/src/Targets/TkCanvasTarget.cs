/*
 * Binds a virtual canvas control to its ITclTkCanvas interface and reads the canvas's text items
 * through that interface.
 */
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.TclTk.Interfaces;

namespace RaltaRix.Adapters.TclTk.Targets
{
    [System.ComponentModel.Designer("RaltaRix.Adapters.TclTk.Design.TkCanvasDesigner,RaltaRix.Adapters.TclTk.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class TkCanvasTarget : VirtualControl
    {
        private ITclTkCanvas mCanvas;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, RaltaRix.Adapters.Virtual.IVirtualControlContainer container)
        {
            // mCanvas is set only here, so GetTextItems fails with a null reference unless
            // Initialize has run first.
            mCanvas = (ITclTkCanvas)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }
        
        public string[] GetTextItems()
        {
            // The object id is passed by ref, so the canvas interface can update it.
            return mCanvas.GetTextItems(ref mObjectId);
        }
    }
}
