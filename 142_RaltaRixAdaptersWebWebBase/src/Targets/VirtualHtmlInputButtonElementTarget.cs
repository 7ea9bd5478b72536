/*
 * Declares the target for HTML button inputs. It differs from the general input target only in the
 * virtual class name it reports.
 */
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using System.ComponentModel.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    [System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Button), "Button.bmp")]
    public class VirtualHtmlInputButtonElementTarget : VirtualHtmlInputElementTarget
    {
        public override string VirtualClassName
        {
            get { return "HTMLInputButtonElement"; }
        }
    }
}
