/*
 * Builds a design component from its id in three steps: fetch its text content, deserialize it
 * with the DI container and check the result. Content comes from the injected content provider by
 * the id's string form. The deserializer gets the container, the content, the id and a flag saying
 * whether TypeInfo should be built. Any failure along the way becomes an ApplicationException
 * naming the id: missing content, a result that is not an IDesignComponent, a missing Site, or a
 * Site without a Container. A null or empty id is rejected first with ArgumentNullException.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Serialization.Wrappers;
using Torrovio.Shared;
using System;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// A design component creator service that creates the design component from the id and the service's content provider.
    /// </summary>
    [Service(typeof(IDesignComponentCreator), ServiceType.Singleton, SupportedContainers.ComponentContainer | SupportedContainers.ServiceContainer | SupportedContainers.Studio)]
    public class DesignComponentCreator : IDesignComponentCreator
    {
        private readonly IDesignComponentContentProvider mContentProvider;
        private readonly IDesignComponentDeserializer mDeserializer;
        /// <summary>
        /// Passed to every deserialization call, so the components it creates share this one
        /// container.
        /// </summary>
        private readonly IDIContainer mDependencyInjectionContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignComponentCreator"/> class.
        /// </summary>
        /// <param name="contentProvider">The content provider.</param>
        /// <param name="deserializer">The deserializer.</param>
        /// <param name="diContainer">The dependency injection container.</param>
        public DesignComponentCreator(IDesignComponentContentProvider contentProvider, IDesignComponentDeserializer deserializer, IDIContainer diContainer)
        {
            mContentProvider = contentProvider;
            mDeserializer = deserializer;
            mDependencyInjectionContainer = diContainer;
        }

        /// <summary>
        /// Creates the design component via its id.
        /// </summary>
        /// <param name="designCompId">The design comp id.</param>
        /// <returns>
        /// The created design component.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">thrown when designCompId is null or empty.</exception>
        /// <exception cref="System.ApplicationException">Unable to get contents of design component. Id: designCompId</exception>
        /// <exception cref="System.ApplicationException">Failed to created design component: designCompId</exception>
        /// <exception cref="System.ApplicationException">Design component is not sited: designCompId</exception>
        /// <exception cref="System.ApplicationException">Design component Site does not have dependencyInjectionContainer : designCompId</exception>
        public IDesignComponent CreateDesignComponent(ComponentIdentity designCompId)
        {
            // Keeps the default of not building TypeInfo, which is usually the cheaper path.
            return CreateDesignComponent(designCompId, false);
        }

        /// <summary>
        /// Creates a design component.
        /// </summary>
        /// <param name="designCompId">The design component identifier.</param>
        /// <param name="createTypeInfo">if set to <c>true</c>, TypeInfo will be created.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">thrown when designCompId is null or empty.</exception>
        /// <exception cref="System.ApplicationException"> Unable to get contents of design component. Id: designCompId</exception>
        /// <exception cref="System.ApplicationException">Failed to created design component: designCompId</exception>
        /// <exception cref="System.ApplicationException">Design component is not sited: designCompId</exception>
        /// <exception cref="System.ApplicationException">Design component Site does not have dependencyInjectionContainer: designCompId</exception>
        public IDesignComponent CreateDesignComponent(ComponentIdentity designCompId, bool createTypeInfo)
        {
            // Checked before any lookup, so a bad id never reaches the content provider, which
            // would throw its own ArgumentNullException for a blank string.
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            string contentString;

            // The id is turned into a string because the content provider looks content up by
            // string id.
            if (!mContentProvider.TryGetContent(designCompId.ToString(), out contentString))
            {
                throw new ApplicationException($"Unable to get contents of design component. Id: {designCompId}");
            }

            // The result is typed object because the deserializer can return any type; the id
            // string and createTypeInfo flag go along with the content.
            object deserializedObj = mDeserializer.Deserialize(mDependencyInjectionContainer, contentString, designCompId.ToString(), createTypeInfo);

            // The as cast gives null for any other type, so a wrong type and a null result both
            // lead to the same exception.
            IDesignComponent designComponent = deserializedObj as IDesignComponent;

            // The checks run in order, so the message names only the first problem found: type
            // first, then Site, then the Site's Container.
            if (designComponent == null)
            {
                throw new ApplicationException($"Failed to created design component: {designCompId}");
            }
            else if (designComponent.Site == null)
            {
                throw new ApplicationException($"Design component is not sited: {designCompId}");
            }
            else if (designComponent.Site.Container == null)
            {
                // This check requires a Site whose Container is set, so every component returned
                // is fully sited.
                throw new ApplicationException($"Design component Site does not have mDependencyInjectionContainer: {designCompId}");
            }

            // On return the component is non-null, sited and has a container, so callers can use
            // Site.Container without a null check.
            return designComponent;
        }
    }
}
