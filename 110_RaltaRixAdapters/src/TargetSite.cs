/*
 * Binds one target to the container that gave it its site. The target, the container and a
 * design-mode flag are fixed when the site is built. The site has no name: reading Name gives null
 * and setting it throws. Service requests go to the container, so a target reaches the container's
 * services through its site.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters {
    public class TargetSite : ISite, IServiceProvider {
        private ITarget mTarget;
        private ITargetContainer mContainer;
        private bool mDesignMode;

        /// <summary>
        /// TargetContainer.Add builds this with the flag taken from its parent's site. Nothing here
        /// checks the arguments for null.
        /// </summary>
        public TargetSite(ITarget target, ITargetContainer container, bool designMode) {
            mTarget = target;
            mContainer = container;
            mDesignMode = designMode;
        }

        #region ISite Members

        /// <summary>
        /// Gets the component associated with the <see cref="ISite"/>
        /// when implemented by a class.
        /// </summary>
        public IComponent Component
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mTarget;
            }
        }

        /// <summary>
        /// Gets the container associated with the <see cref="ISite"/>
        /// when implemented by a class.
        /// </summary>
        public IContainer Container
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mContainer;
            }
        }

        /// <summary>
        /// Determines whether the component is in
        /// design mode when implemented by a class.
        /// </summary>
        public bool DesignMode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mDesignMode;
            }
        }

        /// <summary>
        /// Gets or sets the name of the component associated with the <see cref="ISite"/>
        /// when implemented by a class.
        /// </summary>
        public string Name
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Always null, which matches TargetContainer.Add rejecting names.
                return null;
            }

            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                throw new NotSupportedException("Targets cannot be named.");
            }
        }

        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">The type of service to retrieve.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that implements
        /// the requested service, or null if the service can not be found.
        /// </returns>
        [System.Diagnostics.DebuggerStepThrough]
        public object GetService(Type serviceType)
        {
            // With a TargetContainer behind it, this returns null once that container has been
            // disposed.
            return mContainer.GetService(serviceType);
        }

        #endregion
    }
}
