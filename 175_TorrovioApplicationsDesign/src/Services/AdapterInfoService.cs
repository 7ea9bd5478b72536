/*
 * Answers design-time questions about a component identified by its string id: whether it will
 * listen to IE, and whether that listening was skipped. It also reports whether the iexplore.exe
 * process is registered with the driver event service. The two id-based methods parse the id into
 * a ComponentIdentity and look the component up through GetComponentInstance, returning false when
 * the id is unknown. WillListenToIe caches the HTML utilities service from the first component it
 * finds and reuses it on every later call.
 */
using System;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IAdapterInfoService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class AdapterInfoService : IAdapterInfoService
    {
        #region Member Variables

        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly global::RaltaRix.Services.IDriverEventServiceEx mDriverEventServiceEx;
        /// <summary>
        /// Not readonly: stays null until the first WillListenToIe call that finds a component,
        /// then holds the service taken from that component's site for all later calls.
        /// </summary>
        private global::RaltaRix.Adapters.IHtmlUtilitiesService mHtmlUtilitiesService;

        #endregion

        #region Constructor

        public AdapterInfoService(
            IComponentDictionaryService componentDictionaryService,
            IHierarchyHelperService hierarchyHelperService,
            IComponentInfoService componentInfoService,
            global::RaltaRix.Services.IDriverEventServiceEx driverEventServiceEx)
        {
            this.mComponentDictionaryService = componentDictionaryService;
            this.mHierarchyHelperService = hierarchyHelperService;
            this.mComponentInfoService = componentInfoService;
            this.mDriverEventServiceEx = driverEventServiceEx;
        }

        #endregion

        #region Public Methods

        public bool WillListenToIe(string designCompId)
        {
            // Whitespace-only ids are rejected the same as null, before any lookup.
            if (string.IsNullOrWhiteSpace(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var compId = new global::RaltaRix.Design.ComponentIdentity(designCompId);
            if (this.GetComponentInstance(compId, out global::RaltaRix.Design.IDesignComponent component))
            {
                if (this.mHtmlUtilitiesService == null)
                {
                    var designComponentInitializing = true;
                    this.mHtmlUtilitiesService = component.Site.GetService<global::RaltaRix.Adapters.IHtmlUtilitiesService>(designComponentInitializing);
                }

                // A component that reports its own answer takes precedence; the child scan below
                // is reached only for components that do not implement IUwaInfoProvider.
                if (component is global::RaltaRix.Adapters.IUwaInfoProvider uwaInfoProvider)
                {
                    var uwaWillListenposition = uwaInfoProvider.WillListenToIe();
                    return uwaWillListenposition;
                }
                else if (this.mHtmlUtilitiesService.IsUwaDesignComponent(component.GetType()))
                {
                    // For a component type the HTML utilities service accepts as a UWA design
                    // component, the result is true as soon as one child's type counts as a legacy
                    // web control; no such child, or no children at all, falls through to false.
                    var children = this.mHierarchyHelperService.GetChildren(component);

                    foreach (var control in children)
                    {
                        var type = this.mComponentInfoService.GetComponentType(control);
                        if (this.mHtmlUtilitiesService.IsLegacyWebControl(type))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool UwaListeningToIe()
        {
            // Asks the driver event service whether iexplore.exe is registered as a primary
            // process; no component lookup is involved, so no id is needed.
            var result = this.mDriverEventServiceEx.IsPrimaryProcessRegistered("iexplore.exe");
            return result;
        }

        public bool SkippedListeningToIe(string designCompId)
        {
            if (string.IsNullOrWhiteSpace(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var compId = new global::RaltaRix.Design.ComponentIdentity(designCompId);
            if (this.GetComponentInstance(compId, out global::RaltaRix.Design.IDesignComponent component))
            {
                // Only components that implement IUwaInfoProvider can report a skip; every other
                // found component, like an unknown id, yields false.
                if (component is global::RaltaRix.Adapters.IUwaInfoProvider uwaInfoProvider)
                {
                    return uwaInfoProvider.SkippedListeningToIe();
                }
            }

            return false;
        }

        #endregion

        #region Protected/Private Methods

        /// <summary>
        /// Try-pattern lookup: Contains is checked first so GetDesignComponent is only called for
        /// identities the dictionary holds, and the out value is set to null on a miss.
        /// </summary>
        private bool GetComponentInstance(global::RaltaRix.Design.ComponentIdentity designCompId, out global::RaltaRix.Design.IDesignComponent designComponent) // NOSONAR
        {
            if (!this.mComponentDictionaryService.Contains(designCompId))
            {
                designComponent = null;
                return false;
            }

            designComponent = this.mComponentDictionaryService.GetDesignComponent(designCompId, true);
            return true;
        }

        #endregion
    }
}
