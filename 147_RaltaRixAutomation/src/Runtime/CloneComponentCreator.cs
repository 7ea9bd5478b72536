/*
 * Builds components by reflection and hands each one to a CloneContainer, so every component it
 * creates is sited by that container. The constructor builds the container once from the given
 * service provider and design component. Every later CreateComponent call adds to that one shared
 * container.
 */
using RaltaRix.Design;
using System;
using System.ComponentModel;

namespace RaltaRix.Automation.Runtime
{
    /// <summary>
    /// Creates a container so that we may extract the tracker automation object
    /// so that we can track requests across clones.
    /// </summary>
    public class CloneComponentCreator : RaltaRix.Design.ComponentCreator
    {
        /// <summary>
        /// Shared by every component this creator makes; set only in the constructor.
        /// </summary>
        private CloneContainer mContainer;

        public CloneComponentCreator(IServiceProvider serviceProvider, IDesignComponent designComponent)
            : base(serviceProvider)
        {
            // The base constructor has already received serviceProvider when this check runs,
            // because base initializers execute before the constructor body.
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            if (designComponent == null)
            {
                throw new ArgumentNullException("designComponent");
            }
            mContainer = new CloneContainer(serviceProvider, designComponent);
        }

        public override System.ComponentModel.IComponent CreateComponent( Type componentClass, string name)
        {
	        // The flags include NonPublic, so a type whose parameterless constructor is not public
	        // can still be created. The null argument array selects the parameterless constructor.
	        IComponent component = (IComponent) Activator.CreateInstance( 
                                        componentClass,
                                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance,
                                        null,
                                        null, null);

	        // Adding is what gives the component its site, through CloneContainer.CreateSite. A
	        // name already used in this container makes Container.Add throw.
	        mContainer.Add(component, name);

	        return component;
        }
    }
}
