/*
 * Wraps a designer verb as a menu item: the item copies the verb's text, enabled and visible state
 * when it is built, and a click invokes the verb before the normal click event is raised.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design.UserControls
{
    [ToolboxItem(false), DesignerCategory("Code")]
    public class DesignerVerbMenuItem : ToolStripMenuItem
    {

        private DesignerVerb mVerb = null;

        public DesignerVerbMenuItem(DesignerVerb verb) : base(verb.Text)
        {
            this.Enabled = verb.Enabled;
            this.Visible = verb.Visible;

            this.mVerb = verb;
        }
        protected override void OnClick(System.EventArgs e)
        {
            mVerb.Invoke();
            base.OnClick(e);
        }
    }
}
