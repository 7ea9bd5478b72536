/*
 * A Container whose sites are ClonedInstanceSite objects, built from the service provider and
 * design component given to its constructor. Components added here take their design mode from the
 * design component's site. The extra Add overload names a clone after a prototype component and
 * copies the prototype's unique id onto the clone's site.
 */
using RaltaRix.Design;
using System;
using System.ComponentModel;

namespace RaltaRix.Automation.Runtime
{
    public class CloneContainer : Container
    {
	    readonly IServiceProvider mServiceProvider;
	    readonly IDesignComponent mDesignComponent;

        public CloneContainer( IServiceProvider serviceProvider, IDesignComponent designComponent)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            if (designComponent == null)
            {
                throw new ArgumentNullException("designComponent");
            }
	        mServiceProvider = serviceProvider;
	        mDesignComponent = designComponent;
        }

        public void Add( IComponent comp, IComponent prototypeComp)
        {
            // Adding first creates the site through CreateSite, and the cast below relies on that
            // site being a ClonedInstanceSite. prototypeComp must already have a site, or reading
            // its name throws.
            base.Add(comp, prototypeComp.Site.Name);

            // ensure that the added component has the same Id as the prototype component.
	        ((ClonedInstanceSite)comp.Site).UniqueId = RaltaRix.Design.ClonedInstanceSite.GetUniqueId(prototypeComp);
        }

        protected override ISite CreateSite(IComponent component, string name)
        {
	        // The design-mode flag is read from the design component's own site each time a site
	        // is created, so that site must be set by then.
	        return new RaltaRix.Design.ClonedInstanceSite(component, name, mServiceProvider,
		        this, mDesignComponent, mDesignComponent.Site.DesignMode);
        }
    }
}
