/*
 * Creates designer components and references assemblies through the designer host, marking the
 * host's root component on the assembly reference manager as the creating design component for the
 * length of each call. Every operation sets that mark just before delegating to the host or the
 * type resolution service and clears it in a finally block, so the mark never outlives the call,
 * even when creation throws. Initialize must run before any other member, since every operation
 * reads the fields it sets. The generic overloads cast the result of the Type-based overloads.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// The non-singleton registration lets each creator hold, in its own fields, the host and
    /// services of one designer.
    /// </summary>
    [Service(typeof(IAdapterComponentCreator), ServiceType.NonSingleton, SupportedContainers.Design | SupportedContainers.Studio)]
    public class AdapterComponentCreator : IAdapterComponentCreator
    {
        private IAssemblyReferenceManager mAssemblyReferenceManager;
        private IExtendedTypeResolutionService mTypeResolutionService;
        private IDesignerHost mDesignerHost;

        /// <summary>
        /// All three arguments are required, and a null one throws ArgumentNullException before the
        /// remaining fields are set.
        /// </summary>
        public void Initialize(IDesignerHost designerHost,
                               IAssemblyReferenceManager assemblyReferenceManager,
                               IExtendedTypeResolutionService typeResolutionService)
        {
            mDesignerHost = designerHost ?? throw new ArgumentNullException(nameof(designerHost));
            mAssemblyReferenceManager = assemblyReferenceManager ?? throw new ArgumentNullException(nameof(assemblyReferenceManager));
            mTypeResolutionService = typeResolutionService ?? throw new ArgumentNullException(nameof(ITypeResolutionService));
        }

        #region IAdapterComponentCreator Members

        public T CreateComponent<T>()
        {
            // If the host creates a component that is not a T, the cast throws
            // InvalidCastException after the component already exists.
            return (T)CreateComponent(typeof(T));
        }
        public T CreateComponent<T>(string name)
        {
            return (T)CreateComponent(typeof(T), name);
        }
        public IComponent CreateComponent(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            // The root component must implement IDesignComponent; otherwise this cast throws
            // before the mark is set or anything is created.
            mAssemblyReferenceManager.SetCreatingDesignComponent((IDesignComponent)mDesignerHost.RootComponent);
            try
            {
                return mDesignerHost.CreateComponent(type);
            }
            finally
            {
                // Runs whether creation succeeds or throws, so later work is never attributed to
                // this root component.
                mAssemblyReferenceManager.ClearCreatingDesignComponent();
            }
        }
        public IComponent CreateComponent(Type type, string name)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            // Empty and whitespace-only names are rejected along with null, all with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            mAssemblyReferenceManager.SetCreatingDesignComponent((IDesignComponent)mDesignerHost.RootComponent);
            try
            {
                return mDesignerHost.CreateComponent(type, name);
            }
            finally
            {
                mAssemblyReferenceManager.ClearCreatingDesignComponent();
            }
        }
        public void ReferenceAssembly(System.Reflection.AssemblyName assemblyName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }
            // The same set-and-clear bracket as component creation, so the assembly reference is
            // attributed to the root design component.
            mAssemblyReferenceManager.SetCreatingDesignComponent((IDesignComponent)mDesignerHost.RootComponent);
            try
            {
                ((ITypeResolutionService)mTypeResolutionService).ReferenceAssembly(assemblyName);
            }
            finally
            {
                mAssemblyReferenceManager.ClearCreatingDesignComponent();
            }
        }
        #endregion
    }
}
