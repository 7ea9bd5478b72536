/*
 * Adapts the RaltaRix designer host to the Studio's IDesignerShell and
 * IDesignerShellStateChangeService contracts. The constructor subscribes to the designer index,
 * the component loader and the state-change service, and re-raises their events as the shell's own
 * events, with arguments converted into ComponentIdentity and DesignerShellState values. The query
 * and open methods check the identity, turn it into its string form and hand it to the designer
 * index service; only opening a designer is marshalled onto the UI thread. Separately, every
 * component added anywhere is inspected, and the assemblies of its type chain are registered with
 * the type resolution service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.RaltaRixServices
{
    /// <summary>
    /// This service allows you to control top-level details of the RaltaRix MDI host (create, open, close, etc.).
    /// </summary>
    [Service(typeof(IDesignerShell), ServiceType.Studio, SupportedContainers.All)]
    [Service(typeof(IDesignerShellStateChangeService), ServiceType.Studio, SupportedContainers.All)]
    public class DesignerShell : IDesignerShell, IDesignerShellStateChangeService
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IDesignComponentLoader mDesignComponentLoader;
        private readonly IStateChangeService mStateChangeService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IServiceProvider mServiceProvider;
        /// <summary>
        /// Unlike the other dependencies this field is not readonly, but it is only assigned in the
        /// constructor, where ComponentAdded is hooked.
        /// </summary>
        private IGlobalComponentChangeService mComponentChangeService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IAssemblyHelperService mAssemblyHelperService;

        /// <summary>
        /// Constructs a <see cref="T:Torrovio.Studio.Plugin.RaltaRixServices.DesignerShell"/> instance.
        /// </summary>
        public DesignerShell(IDesignerIndexService designerIndexService, IDesignComponentLoader designComponentLoader, IStateChangeService stateChangeService, IUIThreadInvoker uiThreadInvoker, IServiceProvider serviceProvider, IGlobalComponentChangeService componentChangeService, ITypeResolutionService typeResolutionService, IAssemblyHelperService assemblyHelperService)
        {
            // This runs first in the constructor, before any event handler is attached.
            global::RaltaRix.Utils.SafeInvokeHelper.CreateInvokeControl(true);
            mDesignerIndexService = designerIndexService;
            mDesignComponentLoader = designComponentLoader;
            mStateChangeService = stateChangeService;
            mUiThreadInvoker = uiThreadInvoker;
            mServiceProvider = serviceProvider;
            mComponentChangeService = componentChangeService;
            mTypeResolutionService = typeResolutionService;
            mAssemblyHelperService = assemblyHelperService;

            // Open, closing and closed notifications are forwarded only when the file has a
            // non-empty Id and is not a Rule designer, so Rule designers never raise the shell's
            // designer events.
            mDesignerIndexService.DesignerOpened += delegate(object sender, FileInformationEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.FileInfo?.Id) && e.FileInfo.Type != DesignerType.Rule)
                    DesignerOpened?.Invoke(this, GetComponentDesignerEventArgs(e.FileInfo));
            };
            mDesignerIndexService.DesignerClosing += delegate(object sender, FileInformationEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.FileInfo?.Id) && e.FileInfo.Type != DesignerType.Rule)
                    DesignerClosing?.Invoke(this, GetComponentDesignerEventArgs(e.FileInfo));
            };
            mDesignerIndexService.DesignerClosed += delegate(object sender, DesignerClosedFileInformationEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.FileInfo?.Id) && e.FileInfo.Type != DesignerType.Rule)
                    DesignerClosed?.Invoke(this, GetComponentDesignerEventArgs(e.FileInfo));
            };
            // Loader initialisation events are re-raised unchanged; the shell passes itself as the
            // sender.
            mDesignComponentLoader.Initialized += delegate(object sender, DesignComponentEventArgs e) { DesignComponentInitialized?.Invoke(this, e); };
            mStateChangeService.StateChanged += delegate(object sender, StateChangeEventArgs e)
            {
                // Null state-change arguments are dropped here rather than reaching
                // GetStateChangeEventArgs, which would throw on them.
                if (e != null) StateChange?.Invoke(this, GetStateChangeEventArgs(e));
            };

            mComponentChangeService.ComponentAdded += OnComponentAdded;
        }

        /// <summary>
        /// Occurs when a Designer is opened.
        /// </summary>
        public event ComponentDesignerEventHandler DesignerOpened;

        /// <summary>
        /// Occurs when a Designer is closing.
        /// </summary>
        public event ComponentDesignerEventHandler DesignerClosing;

        /// <summary>
        /// Occurs when a Designer is closed.
        /// </summary>
        public event ComponentDesignerEventHandler DesignerClosed;

        /// <summary>
        /// Occurs when a Design Component is initialized.
        /// </summary>
        public event EventHandler<DesignComponentEventArgs> DesignComponentInitialized;

        /// <summary>
        /// Opens a Designer from a Component Identity.
        /// </summary>
        /// <param name="designCompId">Design Component identifier</param>
        public void OpenDesigner(ComponentIdentity designCompId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            // The open request is marshalled through the UI thread invoker. The identity is passed
            // as its string form, the same key the query methods below use.
            mUiThreadInvoker.Invoke(new Action(delegate { mDesignerIndexService.OpenDesigner(designCompId.ToString(), true); }));
        }

        /// <summary>
        /// Returns the active Design Component.
        /// </summary>
        /// <returns>An <see cref="T:RaltaRix.Design.IDesignComponent"/> object representing the active Design
        /// Component.
        /// </returns>
        public IDesignComponent GetActiveDesignComponent()
        {
            // Returns null when no designer is active or when the active designer's Data is not an
            // IDesignComponent.
            return mDesignerIndexService.GetActiveDesigner()?.Data as IDesignComponent;
        }

        /// <summary>
        /// Returns a collection of open Design Components.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerable`1"/> collection containing the open Design
        /// Components.
        /// </returns>
        public IEnumerable<IDesignComponent> GetOpenDesignComponents()
        {
            // Designers whose Data is not an IDesignComponent are skipped. ToList builds the list
            // once, so later opening or closing of designers does not change a list already
            // returned.
            return mDesignerIndexService.GetOpenDesigners()
                .Where(d => d.Data is IDesignComponent)
                .Select(d => d.Data)
                .Cast<IDesignComponent>()
                .ToList();
        }

        /// <summary>
        /// Returns a Design Component given its identifier.
        /// </summary>
        /// <param name="dcId">The unique identifier for the Design Component.</param>
        /// <returns>An <see cref="T:RaltaRix.Design.IDesignComponent"/> object representing the Design
        /// Component.
        /// </returns>
        public IDesignComponent GetDesignComponent(ComponentIdentity dcId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(dcId))
                throw new ArgumentNullException(nameof(dcId));
            // Returns null both for an unknown id and for a designer whose Data is not an
            // IDesignComponent; callers cannot tell the two apart.
            return mDesignerIndexService.GetDesigner(dcId.ToString())?.Data as IDesignComponent;
        }

        /// <summary>
        /// Returns a value which determines whether the Designer is open.
        /// </summary>
        /// <param name="dcId">The unique identifier for the Design Component.</param>
        /// <returns>A <see cref="T:System.Boolean"/> value indicating whether the Designer is open.</returns>
        public bool IsDesignerOpen(ComponentIdentity dcId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(dcId))
                throw new ArgumentNullException(nameof(dcId));
            return mDesignerIndexService.IsDesignerOpen(dcId.ToString());
        }

        /// <summary>
        /// Returns a value which determines whether the Designer is dirty.
        /// </summary>
        /// <param name="dcId">The unique identifier for the Design Component.</param>
        /// <returns>A <see cref="T:System.Boolean"/> value indicating whether the Designer is dirty.</returns>
        public bool IsDesignerDirty(ComponentIdentity dcId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(dcId))
                throw new ArgumentNullException(nameof(dcId));
            return mDesignerIndexService.IsDesignerDirty(dcId.ToString());
        }

        /// <summary>
        /// Occurs when a change is made to the shell state.
        /// </summary>
        public event global::RaltaRix.Design.StateChangeEventHandler StateChange;

        /// <summary>
        /// Returns the state of the shell.
        /// </summary>
        public DesignerShellState State => GetDesignerShellState(mStateChangeService.State);

        private ComponentDesignerEventArgs GetComponentDesignerEventArgs(FileInformation fileInfo)
        {
            if (fileInfo == null)
                throw new ArgumentNullException(nameof(fileInfo));
            // The event carries only an identity built from the file's Id; the rest of
            // FileInformation is not passed on.
            return new ComponentDesignerEventArgs(new ComponentIdentity(fileInfo.Id));
        }

        private StateChangeEventArg GetStateChangeEventArgs(StateChangeEventArgs changeEventArgs)
        {
            if (changeEventArgs == null)
                throw new ArgumentNullException(nameof(changeEventArgs));

            // Both the previous and the new ShellState go through the same mapping, so any
            // unmapped value shows up as Starting in either position.
            return new StateChangeEventArg(GetDesignerShellState(changeEventArgs.OriginalState), GetDesignerShellState(changeEventArgs.CurrentState));
        }

        private DesignerShellState GetDesignerShellState(ShellState shellState)
        {
            switch(shellState)
            {
                // Initialized maps to Starting, Idle to Running, Closing to Exiting and LoggedOut
                // to LoggedOut. Any other ShellState also becomes Starting.
                case ShellState.Initialized:
                    return DesignerShellState.Starting;
                case ShellState.Idle:
                    return DesignerShellState.Running;
                case ShellState.Closing:
                    return DesignerShellState.Exiting;
                case ShellState.LoggedOut:
                    return DesignerShellState.LoggedOut;
                default:
                    return DesignerShellState.Starting;
            }
        }

        /// <summary>
        /// Makes sure the type resolution service references the assemblies that an added
        /// component's type depends on.
        /// </summary>
        private void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            if (e.Component == null)
                return;

            var componentType = e.Component.GetType();
            var assemblyWrapper = mAssemblyHelperService.CreateWrapper(componentType.Assembly);
            // Components whose type lives in a design assembly are ignored entirely.
            if (mAssemblyHelperService.IsDesignAssembly(assemblyWrapper))
                return;

            // For Torrovio types the whole base-type chain is walked. For example, take Derived in
            // Torrovio assembly A, derived from Base in Torrovio assembly B, derived from a class
            // in a non-Torrovio assembly C. A and B are referenced, C is recorded but not
            // referenced, and the loop stops at object.
            if (mAssemblyHelperService.IsTorrovioAssembly(assemblyWrapper))
            {
                var processedAssemblies = new List<IAssembly>(4);
                while (componentType != typeof(object))
                {
                    // Wrappers already in the list are skipped, so several levels of the hierarchy
                    // that share an assembly trigger only one check.
                    if (!processedAssemblies.Contains(assemblyWrapper))
                    {
                        processedAssemblies.Add(assemblyWrapper);
                        if (mAssemblyHelperService.IsTorrovioAssembly(assemblyWrapper))
                            mTypeResolutionService.ReferenceAssembly(assemblyWrapper.GetName());
                    }

                    componentType = componentType.BaseType;
                    // The loop ends when the type reaches object, which is where the chain of any
                    // class type finishes.
                    assemblyWrapper = mAssemblyHelperService.CreateWrapper(componentType.Assembly);
                }
            }
            else
            {
                // For a type from any other assembly, only that assembly is referenced, and its
                // base types are not walked.
                mTypeResolutionService.ReferenceAssembly(assemblyWrapper.GetName());
            }
        }
    }
}
