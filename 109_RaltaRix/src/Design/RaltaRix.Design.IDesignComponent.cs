/*
 * Contract for a design component that contains other components. It owns their ids, unique ids,
 * scopes and names, holds assembly, file and build references, and runs a start and stop lifecycle
 * for itself and its contents. It also acts as its own reference service, extender provider and
 * extender provider service. It takes part in deserialization and initialization callbacks and
 * supplies CodeDom data, so designers and serializers can use it directly.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.TypeManagement;

namespace RaltaRix.Design;

/// <summary>
/// Extending IReferenceService and IExtenderProviderService lets designer code that asks for either
/// service be given the design component itself.
/// </summary>
public interface IDesignComponent : IComponent, IDisposable,
       IReferenceService, IExtenderProvider,
       IPostDeserialization, IPostInitialization,
       IDeserializationCallback, IPostRuntimeDeserialization,
       ICodeDomDataProvider, IExtenderProviderService
{
    /// <summary>
    ///  Gets or sets the component info that is associated with the design component.
    /// </summary>
    IComponentInfo ComponentInfo
    {
        get;
        set;
    }

    /// <summary>
    /// 	Gets the nested service container for the design component.
    /// </summary>
    IServiceContainer ServiceContainer
    {
        get;
    }

    /// <summary>
    ///  Gets or sets the name of the component.
    /// </summary>
    string Name
    {
        get;
        set;
    }

    /// <summary>
    ///  Gets the RASL name of the component which is:
    /// 	"project.[namespace.]name".
    /// </summary>
    string RaslName
    {
        get;
    }

    /// <summary>
    ///  Gets or sets whether the component should be started when the project runs.
    /// </summary>
    bool StartOnProjectStart
    {
        get;
        set;
    }

    /// <summary>
    ///  Gets or sets the flag to catch component resolution errors so that
    ///  the ComponentResolutionError event may be fired when component resolution cannot
    ///  be satisfied. The default value is true.
    ///
    ///  If this is false then ComponentResolutionException may be thrown directly if
    ///  a component instance cannot be resolved....
    /// </summary>
    bool CatchComponentResolutionErrors
    {
        get;
        set;
    }

    /// <summary>
    ///  Gets the local namespace qualified name of the component,
    ///  "namespace.name"
    /// </summary>
    string FullName
    {
        get;
    }

    /// <summary>
    ///  Gets or sets the id of the component.
    /// </summary>
    ComponentIdentity Id
    {
        // Id is the settable local id, while UniqueId below is read-only.
        get;
        set;
    }

    /// <summary>
    /// Gets the unique identifier of the component.
    /// </summary>
    ComponentIdentity UniqueId
    {
        get;
    }

    /// <summary>
    ///  Gets or sets the scope of the component within the design, local, or
    /// 	global.
    /// </summary>
    ConnectableScope Scope
    {
        // Takes ConnectableScope flags, so Local | Global is a valid value; AllowScope lets
        // implementers filter which scopes they accept.
        get;
        set;
    }

    /// <summary>
    ///  Gets a value indicating whether or not the component is in design.
    /// </summary>
    bool InDesign
    {
        get;
    }

    /// <summary>
    ///  Gets a value indicating whether or not the design is in design time.
    ///  (i.e. The IDE has not put the components into design mode, but values can
    ///   be retrieved.)
    /// </summary>
    bool DesignTime
    {
        get;
    }

    /// <summary>
    /// Four separate reference sets are exposed; FileReferences and BuildReferences share the
    /// IFileReferences type but are separate properties.
    /// </summary>
    IAssemblyReferences AssemblyReferences
    {
        get;
    }

    IDynamicAssemblyReferences DynamicAssemblyReferences
    {
        get;
    }

    IFileReferences FileReferences
    {
        get;
    }

    IFileReferences BuildReferences
    {
        get;
    }

    /// <summary>
    ///  Initializes the design component object.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Declared apart from Initialize, so runtime references can be set up in their own call.
    /// </summary>
    void InitializeRuntimeReferences();

    /// <summary>
    ///  Gets the scope of the component indicated.
    /// </summary>
    /// <param name="c">Component of interest.</param>
    /// <returns>Scope of the component off interest.</returns>
    ConnectableScope GetScope(IComponent c);

    /// <summary>
    ///  Sets the scope of the component indicated.
    /// </summary>
    /// <param name="c">Component of interest.</param>
    /// <param name="newScope">New scope on component.</param>
    void SetScope(IComponent c, ConnectableScope newScope);

    /// <summary>
    /// Per-component counterpart of the FullName property, taking the contained component to name.
    /// </summary>
    string GetFullName(IComponent c);


    /// <summary>
    ///  Gets the local id of the component indicated.
    /// </summary>
    /// <param name="c">Component of interest.</param>
    /// <returns>ID of the component off interest.</returns>
    ComponentIdentity GetId(IComponent c);

    /// <summary>
    ///  Sets the local id of the component indicated.
    /// </summary>
    /// <param name="c">Component of interest.</param>
    /// <param name="id">ID to set on component.</param>
    void SetId(IComponent c, ComponentIdentity id);

    /// <summary>
    /// Takes the same arguments as SetId; IComponentIndexService.ForceSetId offers a matching
    /// forced path at the index level.
    /// </summary>
    void ForceSetId(IComponent c, ComponentIdentity id);

    /// <summary>
    ///  Gets the unique identifier of the component indicated.
    /// </summary>
    /// <param name="c">Component of interest.</param>
    /// <returns>Unique ID of the component off interest.</returns>
    ComponentIdentity GetUniqueId(IComponent c);

    /// <summary>
    /// Declared next to the Start overloads as a separate lifecycle call.
    /// </summary>
    void BeforeStart();

    /// <summary>
    ///  Instructs the design component to start itself, and all the
    ///  components it contains.
    /// </summary>
    void Start();

    /// <summary>
    /// Takes an ISynchronizeInvoke, the standard interface for marshalling calls onto a chosen
    /// thread such as a WinForms UI thread.
    /// </summary>
    void Start(System.ComponentModel.ISynchronizeInvoke syncObject);

    /// <summary>
    ///  Instructs the design component and all the components it contains to
    ///  stop thier excution.
    /// </summary>
    void Stop();

    /// <summary>
    ///  Helper method to notify listener after the component has been stoped.
    /// </summary>
    void AfterStop();

    /// <summary>
    ///  Sends QueryStart trigger to cancelable listeners to determine
    ///  whether component being started can be stopped.
    /// </summary>
    bool QueryStart();

    /// <summary>
    ///  Sends QueryStop trigger to cancelable listeners to determine
    ///  whether component being stopped can be stopped.
    /// </summary>
    bool QueryStop();

    /// <summary>
    ///  Terminates this component.
    /// </summary>
    void Terminate();

    /// <summary>
    ///  Gets a value indicating that this component is running.
    /// </summary>
    bool IsRunning
    {
        get;
    }

    /// <summary>
    /// Gets a value indiciating that this component has been started.
    /// </summary>
    bool IsStarted
    {
        get;
    }

    /// <summary>
    ///  Gets a value indicating this component is suspended.
    /// </summary>
    bool IsSuspended
    {
        get;
    }

    /// <summary>
    /// Settable, unlike the read-only IsRunning, IsStarted and IsSuspended state above it.
    /// </summary>
    bool IsStartStoppable
    {
        get; set;
    }
    /// <summary>
    ///  Helper method to allow derived classes to filter for desired scopes.
    /// </summary>
    bool AllowScope(ConnectableScope scope);

    /// <summary>
    ///  Determines whether the component should be started at runtime.
    /// </summary>
    /// <remarks>
    ///  This method is overridden on the top level components which "actively"
    ///  automate together.
    /// </remarks>
    /// <returns>
    ///  False if this component is not considered a "top level" component and
    ///  should not be started by the engine.
    /// </returns>
    bool ShouldStartAtRuntime();

    /// <summary>
    ///  Returns the design time resources for the specified resource object.
    /// </summary>
    /// <param name="name">The name of the resource.</param>
    /// <param name="createIfMissing">Whether you want one created if one does not exist.</param>
    IDesignComponentResources GetResources(string name, bool createIfMissing);

    /// <summary>
    /// Terminated, Started and Stopped are plain notifications.
    /// </summary>
    event EventHandler Terminated;

    /// <summary>
    /// Starting and Stopping use CancelEventHandler, so a handler can set Cancel to veto the
    /// transition.
    /// </summary>
    event CancelEventHandler Starting;

    event EventHandler Started;

    event CancelEventHandler Stopping;

    event EventHandler Stopped;
}
