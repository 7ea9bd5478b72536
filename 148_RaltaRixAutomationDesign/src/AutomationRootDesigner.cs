using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Services;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// The root designer the Automator's [Designer] attribute names. Its view is the automation's diagram, the
    /// <see cref="AutomationDesignerControl"/>, made once for the designed automator: the control registers itself on
    /// the automator's site (IAutomationView, IAutomationDesigner, IConnectionService, ...). The field names only the
    /// interface: the control holds WPF scroll bars, and a designer whose fields name it could not load where WPF is missing.
    /// The automator's summary is served on its site (IAutomationSummaryUIService).
    /// </summary>
    public class AutomationRootDesigner : RootComponentDesigner
    {
        private IAutomationView mView;

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            component.Site.GetService<IDesignerHost>(true).AddService<IAutomationSummaryUIService>(new AutomationSummaryUIService((IAutomator)component), false);
        }

        protected override object GetView()
        {
            return mView ??= new AutomationDesignerControl((IAutomator)Component);
        }

        protected override bool GetToolSupported(ToolboxItem tool)
        {
            return true;
        }

        protected override void ToolPicked(ToolboxItem tool)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mView != null)
            {
                ((IDisposable)mView).Dispose();
                mView = null;
            }

            base.Dispose(disposing);
        }
    }
}
