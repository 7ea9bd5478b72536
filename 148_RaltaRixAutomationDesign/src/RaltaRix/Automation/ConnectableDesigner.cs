/*
 * Minimal designer for a component: Initialize stores the component that Component returns, Verbs
 * exposes a collection this class never fills, and DoDefaultAction and Dispose do nothing.
 */
namespace RaltaRix.Automation
{
    public class ConnectableDesigner : System.ComponentModel.Design.IDesigner
    {
        private System.ComponentModel.IComponent mComponent;

        public System.ComponentModel.IComponent Component => this.mComponent;

        public System.ComponentModel.Design.DesignerVerbCollection Verbs => this.mVerbs;

        public void Initialize(System.ComponentModel.IComponent component)
        {
            // Component stays null until this is called.
            this.mComponent = component;
        }

        public void DoDefaultAction()
        {
        }

        public void Dispose()
        {
        }

        private System.ComponentModel.Design.DesignerVerbCollection mVerbs = new System.ComponentModel.Design.DesignerVerbCollection();
    }
}
