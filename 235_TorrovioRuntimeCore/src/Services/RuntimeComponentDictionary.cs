/*
 * Resolves runtime components across a runtime and its child runtimes, extending the base
 * component dictionary. Lookups by project id go to the child runtime whose project matches.
 * Lookups that the base cannot satisfy take the alternative path, which either asks the
 * alternative design component provider or searches each child runtime's dictionary. Dynamically
 * loaded design components can also be started on demand when DynamicStartEnabled is set. The
 * protected internal helpers expose the overridden behaviour so subclasses can reuse it.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using Torrovio.Core.Services;
using Torrovio.Shared;
using System.ComponentModel;
using System.Linq;
using Torrovio.Core;


namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IComponentDictionaryService), ServiceType.Default, SupportedContainers.Runner)]
    [Service(typeof(IRuntimeComponentDictionary), ServiceType.Default, SupportedContainers.Runner)]
    public class RuntimeComponentDictionary : ComponentDictionaryService, IRuntimeComponentDictionary
    {
        #region Declarations
        private readonly IDIProvider mDIProvider;
        private readonly IAlternativeDesignComponentProvider mAlternativeDesignComponentProvider;
        /// <summary>
        /// Ids already announced through OnDesignComponentAdded. A component served by the
        /// alternative provider raises that notification only once, however many times it is looked
        /// up.
        /// </summary>
        private readonly List<ComponentIdentity> mAlternativeIdsAdded = new List<ComponentIdentity>();

        #endregion
        public RuntimeComponentDictionary(IDIProvider dIProvider, IHierarchyHelperService hierarchyHelperService,
            IClonedInstanceBroker clonedInstanceBrokerService, IDesignComponentProvider designComponentProvider,
            IProjectContentService projectContentService, ILogger logger, IAlternativeDesignComponentProvider alternativeDesignComponentProvider)
            : base(dIProvider, hierarchyHelperService, clonedInstanceBrokerService, designComponentProvider, projectContentService, logger)
        {
            mDIProvider = dIProvider;
            mAlternativeDesignComponentProvider = alternativeDesignComponentProvider;
        }


        #region Public Methods

        #endregion

        #region Properties
        /// <summary>
        /// True if dynamic start is enabled, otherwise false. 
        /// True if the design component has been loaded without a "start" and has "StartOnProjectStart" equal to true.        
        /// In that case the design component should be started on demand.
        /// </summary>
        public bool DynamicStartEnabled { get; set; }
        #endregion

        /// <inheritdoc/>
        protected override void OnDynamicLoad(IDesignComponent designComponent)
        {
            InternalOnDynamicLoad(designComponent);            

        }


        /// <inheritdoc/>
        protected override bool TryAlternativeGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            return InternalTryAlternativeGet(uniqueId, out comp);
        }

        /// <summary>
        /// Lookups follow this order: an empty project id searches this dictionary, a project id
        /// that matches a child runtime is delegated to that child's dictionary, and an unknown
        /// project id falls back to the base GetNoAlternative lookup.
        /// </summary>
        public override IComponent Get(string projectId, ComponentIdentity uniqueId, bool throwIfNotFound = true)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException(nameof(uniqueId));
            }

            if (String.IsNullOrEmpty(projectId))
            {
                return base.Get(uniqueId, throwIfNotFound);
            }

            //Get child runtime with component dictionary that contains project            
            IRuntime parentRuntime = mDIProvider.GetInstance<IRuntime>();
            // SingleOrDefault throws if more than one child runtime reports the same project id,
            // and yields null when none does.
            IRuntime childRuntime = parentRuntime.ChildRuntimes
                .SingleOrDefault(r => r.GetProjectId() == projectId);

            if (childRuntime == null)
            {
                return base.GetNoAlternative(uniqueId, throwIfNotFound);
            }
            // The child's dictionary is called without a project id, so it resolves the component
            // within its own runtime.
            IComponentDictionaryService childCompDictionary = childRuntime.GetInstance<IComponentDictionaryService>();
            return childCompDictionary.Get(uniqueId, throwIfNotFound);
        }

        #region Protected Internal

        /// <summary>
        /// Method so that subclasses can call the protected method
        /// </summary>
        /// <param name="designComponent"></param>
        protected internal void InternalOnDynamicLoad(IDesignComponent designComponent)
        {
            //Call the base class method which should attempt to start the component if StartOnProjectStart is true. 
            //We also need to attempt to do that below to support dynamic loading.
            base.OnDynamicLoad(designComponent);

            //Start component if the dynamic start option is enabled, the configuration of start on start is true 
            //and the component has not been instantiated. In that case start it on demand.
            if (DynamicStartEnabled && designComponent.StartOnProjectStart)
            {
                ITestRunConfigService testRunConfigService = mDIProvider.TryGetInstance<ITestRunConfigService>();
                IComponentInfoService componentInfoService = mDIProvider.GetInstance<IComponentInfoService>();
                //Don't start test run services. The TestRunner should Start the test run config component on demand. 
                if (testRunConfigService == null ||
                    !componentInfoService.IsDesignComponentKind(designComponent, DesignComponentKind.TestExplorer))
                {
                    Logger.LogInformation<RuntimeComponentDictionary>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - starting design component after it was dynamically loaded. Name: {designComponent.FullName} Id: {designComponent.UniqueId}");
                    designComponent.Start();
                }
            }
        }

        /// <summary>
        /// InternalTryAlternativeGet
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="comp"></param>
        /// <returns>If the component was found.</returns>
        protected internal bool InternalTryAlternativeGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            // When the provider does not list the id's parent, each child runtime is asked in
            // order and the first hit wins. If none has it, the result is false with a null
            // component.
            if (!mAlternativeDesignComponentProvider.Contains(uniqueId.ParentId))
            {
                IRuntime parentRuntime = mDIProvider.GetInstance<IRuntime>();

                foreach (var childRuntime in parentRuntime.ChildRuntimes)
                {
                    IComponentDictionaryService childCompDictionary = childRuntime.GetInstance<IComponentDictionaryService>();
                    if (childCompDictionary.TryGet(uniqueId, out comp))
                    {
                        return true;
                    }
                }

                comp = null;
                return false;
            }

            // Otherwise the provider alone decides, and a miss returns false without consulting
            // child runtimes.
            if (!mAlternativeDesignComponentProvider.TryGet(uniqueId, out comp))
            {
                return false;
            }

            // Only design components trigger the added notification. The id is recorded before the
            // notification is raised, so a repeat lookup does not raise it again.
            if (comp is IDesignComponent designComponent && !mAlternativeIdsAdded.Contains(uniqueId))
            {
                mAlternativeIdsAdded.Add(uniqueId);
                OnDesignComponentAdded(false, designComponent);
            }

            return true;
        }
        #endregion
    }
}
