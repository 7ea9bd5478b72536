/*
 * Creates design components through IDesignComponentCreator and initializes them in a fixed
 * sequence. Load runs Create followed by Initialize. Initialize requires a sited component. It
 * runs the four deserialization and initialization callbacks in order, turns on undo, and then
 * raises Initialized. Callers that use Create directly must call Initialize themselves before the
 * component is ready.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Core.ComponentServices
{
    [RaltaRix.ServiceAttribute(typeof(IDesignComponentLoader), RaltaRix.ServiceType.CloneableService, RaltaRix.SupportedContainers.CrossContainer)]
    public class DesignComponentLoader : IDesignComponentLoader
    {
        private readonly IDesignComponentCreator mDesignComponentCreator;

        public event EventHandler<DesignComponentEventArgs> Initialized;

        public DesignComponentLoader(IDesignComponentCreator designCompCreator)
        {
            mDesignComponentCreator = designCompCreator;
        }

        public IDesignComponent Load(ComponentIdentity designCompId)
        {
            return Load(designCompId, false);
        }

        /// <summary>
        /// createTypeInfo is passed straight to the creator. The Initialized event reports whether
        /// the resulting component is a ComponentTypeInfo.
        /// </summary>
        public IDesignComponent Load(ComponentIdentity designCompId, bool createTypeInfo)
        {
            IDesignComponent designComp = Create(designCompId, createTypeInfo);

            Initialize(designComp);

            return designComp;
        }

        public IDesignComponent Create(ComponentIdentity designCompId)
        {
            return Create(designCompId, false);
        }

        public IDesignComponent Create(ComponentIdentity designCompId, bool createTypeInfo)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException("designCompId");

            IDesignComponent designComp = mDesignComponentCreator.CreateDesignComponent(designCompId, createTypeInfo);

            // A null from the creator becomes an ApplicationException naming the Id, so callers
            // never receive null.
            if (designComp == null)
                throw new ApplicationException($"Unable to create design component. Id: {designCompId}");

            return designComp;
        }

        public void Initialize(IDesignComponent designComp)
        {
            if (designComp == null)
                throw new ArgumentNullException("designComp");

            // Site must exist first, because the service container and the undo engine are both
            // obtained through it.
            if (designComp.Site == null)
                throw new ApplicationException("DesignComponent is not sited.");

            // This emulates what we used to do in 'CreateDesignComponent' but is a
            // better method as it avoids cascades to 'Display' properties

            IServiceContainer serviceContainer = designComp.Site.GetService<IServiceContainer>(true);

            serviceContainer.AddService(typeof(IDesignComponent), designComp);	//need this temporarily for OnPostDeserialize to set serviceprovider on the generics. 

            // 1) IDeserializationCallback.OnDeserialization
            ((IDeserializationCallback)designComp).OnDeserialization(this);

            // 2) IPostDeserialization.OnDeserializationComplete
            ((IPostDeserialization)designComp).OnDeserializationComplete(this);

            // 3) IPostRuntimeDeserialization.OnPostDeserialize
            ((IPostRuntimeDeserialization)designComp).OnPostDeserialize(designComp.ServiceContainer);

            // 4) IPostInitialization.OnInitializationComplete
            ((IPostInitialization)designComp).OnInitializationComplete(this);

            // Component is now sited and initialized.

            // Enable undo only after all init is complete.
            RaltaRix.Services.IUndoEngineService undoEngine =  designComp.Site.GetService<RaltaRix.Services.IUndoEngineService>(false);
            
            // Undo is enabled only when the site provides an undo engine. It stays disabled during
            // the callbacks, so changes made while initializing are not recorded for undo.
            if (undoEngine != null)
                undoEngine.Enabled = true;

            Initialized?.Invoke(this, new DesignComponentEventArgs(designComp is global::RaltaRix.Reflection.ComponentTypeInfo, designComp));
        }
    }
}
