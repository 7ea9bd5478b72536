/*
 * Designer that re-raises change notifications for its XML document component. When it is
 * initialised it subscribes to the site's IComponentChangeService, and it unsubscribes when
 * disposed. Whenever the changed object is not an IComponent, it raises a change on its own
 * component with no member or values, so the designer treats that component as changed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace RaltaRix.Controls.Design.XML
{
    public class XmlDocumentComponentDesigner : ComponentDesigner
    {
        private IComponentChangeService mComponentChangeService;

        private void ComponentChangeService_ComponentChanged(Object sender, ComponentChangedEventArgs e)
        {
            // The re-raised event names this designer's Component, which is an IComponent, so that
            // event does not pass this test and the handler does not recurse.
            if (!(e.Component is IComponent))
            {
                mComponentChangeService.OnComponentChanged(Component, null, null, null);
            }
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // component.Site must be non-null here. A missing change service stops initialisation
            // with ServiceNotAvailableException.
            mComponentChangeService = component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (mComponentChangeService == null)
            {
                throw new ServiceNotAvailableException(typeof(IComponentChangeService));
            }
            mComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentChangeService_ComponentChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (mComponentChangeService != null))
            {
                // A new delegate for the same target and method compares equal to the one added in
                // Initialize, so this removes the subscription.
                mComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentChangeService_ComponentChanged);
                mComponentChangeService = null;

            }
            base.Dispose(disposing);

        }
    }

}
