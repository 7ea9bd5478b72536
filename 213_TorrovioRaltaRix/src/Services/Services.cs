/*
 * Service contracts that the program's parts ask each other for. They cover adapter and desktop
 * settings, assembly access, resolution and change notification, serialization and compression,
 * container type, context lookup, credential dialogs, automation member lookup and design
 * component content. Each is an interface only. Several of them return a bool and hand their
 * actual result back through out parameters.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using Torrovio.Diagnostics;
using Torrovio.RaltaRix.Query;
using Torrovio.Recording;
using Torrovio.Shared;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// The values are implicit: EntryPoint 0, ExitPoint 1, Action 2, Macro 3.
    /// IAutomationComponentBridge.IsComponentKind tests a component against one of them.
    /// </summary>
    public enum AutomationComponentKind
    {
        EntryPoint,
        ExitPoint,
        // the toolbox's action change service names these
        Action,
        Macro
    }

    /// <summary>
    /// Encapsulates the type of node during recording.
    /// </summary>
    public enum ContainerType
    {
        /// <summary>
        /// Studio is 0 and so is the default; Runtime is 1, Tools 2, IEUserDesktop 3 and Workflow
        /// 4. Adding new names at the end keeps the existing numbers.
        /// </summary>
        Studio,
        Runtime,
        Tools,

        // The IE user desktop (UD) container the StartMyDay control service checks for; no container here reports it.
        IEUserDesktop,

        // The workflow container, where a LINQ script method's compile errors throw instead of showing; no container here reports it.
        Workflow
    }

    /// <summary>
    /// A service to determine whether the Universal Windows Adapter is actually listening to the
    /// IE Adapter.
    /// </summary>
    public interface IAdapterInfoService
    {
        /// <summary>
        /// WillListenToIe and SkippedListeningToIe take a design component id, while
        /// UwaListeningToIe takes no argument.
        /// </summary>
        bool WillListenToIe(string designCompId);

        bool UwaListeningToIe();

        bool SkippedListeningToIe(string designCompId);
    }

    /// <summary>
    /// Integrated control for the Micro Taskbar.
    /// </summary>
    public interface IAgileDesktopService
    {
        /// <summary>
        /// Start takes the runtime as a plain object together with a UI folder path. Stop and
        /// Shutdown are separate members, and neither takes arguments.
        /// </summary>
        void Start(object runtime, string uiFolder);

        void Stop();
        void Shutdown();
    }

    /// <summary>
    /// Integrated control for the Micro Taskbar.
    /// </summary>
    public interface IAgileDesktopSettingsService
    {
        /// <summary>
        /// Every setting is read-only, so this service only reports values. ReadUITimeout is an int
        /// with no unit stated here, and AccentColor is a System.Drawing.Color.
        /// </summary>
        string LogoUrl { get; }

        bool UserCanHide { get; }

        bool UserCanExit { get; }

        bool TopMost { get; }

        int ReadUITimeout { get; }

        Color AccentColor { get; }

        string ViewType { get; }
        /// <summary>
        /// ViewType and CustomImagePath are free strings; no fixed set of values is declared for
        /// them.
        /// </summary>
        string CustomImagePath { get; }
    }

    /// <summary>
    /// Provides access to assembly information and types defined by the body of code
    /// independent of the execution context in which it runs.
    /// </summary>
    public interface IAssembly
    {
        /// <summary>
        /// Gets the basic information assigned when an assembly was produced.
        /// </summary>
        /// <returns>The basic information about an assembly.</returns>
        string FullName { get; }

        /// <summary>
        /// GetName returns a System.Reflection.AssemblyName, the same shape Assembly.GetName gives,
        /// while FullName is its string form.
        /// </summary>
        AssemblyName GetName();

        /// <summary>
        /// Gets an enumeration of all types exposed by the assembly
        /// </summary>
        /// <returns>An enumeration of all the types defined by the assembly.</returns>
        IEnumerable<System.Type> GetTypes();

        /// <summary>
        /// Gets the named type exposed by the assembly, if it exists.
        /// </summary>
        /// <param name="typeName">The fully qualified type name, including namespaces.</param>
        /// <returns>The type defined by the specified resource name, or null if it does not exist.</returns>
        System.Type GetType(string typeName);

        /// <summary>
        /// Gets the underlying transparent proxy of the <see cref="System.Reflection.Assembly"/> instance.
        /// </summary>
        Assembly Assembly { get; }

        /// <summary>
        /// Gets the path URI to the assembly.
        /// </summary>
        string Location { get; }

        /// <summary>
        /// Gets an enumeration of assembly referenced by the body of code defined in the underlying
        /// assembly.
        /// </summary>
        /// <returns>An enumeration of assemblies referenced by the assembly.</returns>
        IEnumerable<AssemblyName> GetReferencedAssemblies();

        /// <summary>
        /// Gets an enumeration of all resources compiled with the underlying assembly.
        /// </summary>
        /// <returns>An enumeration of compiled resources.</returns>
        IEnumerable<string> GetResourceNames();

        /// <summary>
        /// Gets the named resource from the assembly, if it exists.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns>The data stream of the specified resource, or null if it does not exist.</returns>
        Stream GetResourceStream(string resourceName);

        /// <summary>
        /// Unlike GetResourceStream, this takes both a resource file name and a resource name and
        /// returns a string instead of a stream.
        /// </summary>
        string GetResourceString(string resourceFileName, string resourceName);
    }

    /// <summary>
    /// A service capable of providing a notification when the resolved body of code changes.
    /// </summary>
    public interface IAssemblyChangedService
    {
        /// <summary>
        /// The event carries AssemblyChangedEventArgs. OnAssemblyChanged belongs to the interface,
        /// so any holder of the service can pass in an old and a new IAssembly, not only the
        /// implementer.
        /// </summary>
        event EventHandler<AssemblyChangedEventArgs> AssemblyChanged;

        void OnAssemblyChanged(IAssembly oldAssembly, IAssembly newAssembly);
    }

    /// <summary>
    /// A service that tells the runtime what to do when attempting to resolve an assembly.
    /// </summary>
    public interface IAssemblyResolveSubscriptionService
    {
        /// <summary>
        /// ResolveEventHandler is the delegate type of AppDomain.AssemblyResolve: it receives the
        /// requested name in ResolveEventArgs and returns an Assembly, or null when it has none.
        /// Subscribe reports success as a bool. Unsubscribe takes no handler, so the implementation
        /// has to keep the one it was given.
        /// </summary>
        bool Subscribe(ResolveEventHandler resolveEventHandler);

        void Unsubscribe();
    }

    public interface IAuthenticationService
    {
        /// <summary>
        /// UserName is read-write, and it is the only user detail in this contract.
        /// </summary>
        string UserName { get; set; }
    }

    public interface IAutomationComponentBridge
    {
        /// <summary>
        /// Tests an IComponent against one AutomationComponentKind, for example whether it is an
        /// EntryPoint.
        /// </summary>
        bool IsComponentKind(IComponent component, AutomationComponentKind kind);
    }

    /// <summary>
    /// A centralized service to provide information for the MemberInfo of a particular type that
    /// embodies a RaltaRix automation metadata.
    /// </summary>
    public interface IAutomationMemberInfoService
    {
        /// <summary>
        /// The getter and setter lookups hand back a property name and its MethodInfo through out
        /// parameters, with the bool reporting success. IsPropertyAutomation gives a plain yes or
        /// no for an automation id.
        /// </summary>
        bool TryGetGetterInfo(string automationId, out string propertyName, out MethodInfo methodInfo);

        bool TryGetSetterInfo(string automationId, out string propertyName, out MethodInfo methodInfo);

        bool IsPropertyAutomation(string automationId);
    }

    /// <summary>
    /// Provides binary serialization of <see cref="System.Serializable"/>-decorated types.
    /// </summary>
    public interface IBinaryFormatterSerializer
    {
        /// <summary>
        /// Serializes an object, or graph of connected objects, to the specified array.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>The root object.</returns>
        byte[] Serialize(object obj);

        /// <summary>
        /// Deserializes a byte array produced by a <see cref="System.BinaryFormatter"/> instance.
        /// </summary>
        /// <param name="stream">The </param>
        /// <returns>The root object.</returns>
        /// <typeparam name="T">The expected type of the root node, or a supertype of it.</typeparam>
        object Deserialize<T>(Stream stream);

        /// <summary>
        /// Deserializes a byte array produced by a <see cref="System.BinaryFormatter"/> instance.
        /// </summary>
        /// <param name="array">The array to deserialize.</param>
        /// <returns>The root object.</returns>
        /// <typeparam name="T">The expected type of the root node, or a supertype of it.</typeparam>
        object Deserialize<T>(byte[] array);

        /// <summary>
        /// Deserializes a byte array produced by a <see cref="System.BinaryFormatter"/>
        /// instance.
        /// </summary>
        /// <param name="array">The array to deserialize.</param>
        /// <param name="type">The expected type of the root node, or a supertype of it.</param>
        /// <returns>The root object.</returns>
        object Deserialize(byte[] array, Type type);

        /// <summary>
        /// Deserializes a byte array produced by a <see cref="System.BinaryFormatter"/>
        /// instance.
        /// </summary>
        /// <param name="data">The array to deserialize.</param>
        /// <returns>The root object.</returns>
        object Deserialize(byte[] array);
    }

    /// <summary>
    /// A service capable of decompressing data produced by compression.
    /// </summary>
    public interface ICompressorService
    {
        /// <summary>
        /// Compresses the provided byte array data.
        /// </summary>
        /// <param name="data">The data to compress.</param>
        /// <returns>The resulting compressed data after encoding is completed.</returns>
        byte[] Compress(byte[] data);

        /// <summary>
        /// Decompresses the provided byte array data.
        /// </summary>
        /// <param name="data">The data to decompress.</param>
        /// <returns>The resulting uncompressed data after decoding is completed.</returns>
        byte[] Decompress(byte[] data);
    }

    /// <summary>
    /// A service to get the property values of the HierarchyProjections used to create the
    /// TreeElement hierarchy.
    ///
    /// When a host needs to determine a class-based-scoping filter or scoping path for the
    /// component being recorded, it must pass the ConnectableHostControl for that component to
    /// this service.
    ///
    /// If for performance reasons the host wants to analyze the scope data for a set of components,
    /// it can populate the service's hosthelper to component map by making repeated calls with
    /// different component arguments.  Then when the host wants to process the scoping data, it
    /// can pass in a null to the service for the hosthelper argument, and the service will use the
    /// same set of hosthelpers it used the previous time was called.  This avoids the need for
    /// repeated calls to copy property values in the same hierarchy.
    ///
    /// The three properties that convey the scoping data are :
    /// 1) ClassBasedScopingNameProperty -- The property name to use in ClassIndex automations.
    /// 2) ClassBasedScopedValueProperty -- The property value to use in ClassIndex automations
    /// 3) ScopingPath -- The full path from the application to the component being recorded.
    /// </summary>
    public interface IConnectableHostHelperBridgeService
    {
        /// <summary>
        /// Takes a component and an automation id and answers whether that automation is in scope
        /// for the component.
        /// </summary>
        bool IsInScope(IComponent component, string automationId);
    }

    public interface IContainerTypeService
    {
        /// <summary>
        /// Reports which ContainerType the code is running in; an implementer that returns the
        /// default value reports Studio.
        /// </summary>
        ContainerType GetContainerType();
    }

    /// <summary>
    /// Obtains useful information about the context being used currently.
    /// </summary>
    public interface IContextHelperService
    {
        /// <summary>
        /// Gets an enumeration of the identifiers of all context design components.
        /// </summary>
        /// <returns>An enumeration of zero or more identifiers.</returns>
        IEnumerable<string> GetContextIds();

        /// <summary>
        /// Gets the context--if any--for the specified design component.
        /// </summary>
        /// <param name="designCompId">The design component identifier of the component to interrogate.</param>
        /// <returns>The identifier of the context to which the specified component belongs.</returns>
        string GetContextId(string designCompId);

        /// <summary>
        /// Determines whether the specified design component identifier refers to a context.
        /// </summary>
        /// <param name="designCompId">The design component identifier to evaluate.</param>
        /// <returns>True if the specified design component identifier refers to a design component considered a context for RaltaRix; otherwise, false.</returns>
        bool IsContext(string designCompId);

        /// <summary>
        /// Determines whether the this automation context instance is a context instance.
        /// </summary>
        /// <returns>True if the this automation context instance is a context instance; otherwise, false.</returns>
        bool IsContextInstance();
    }

    /// <summary>
    /// Both overloads return a bool and hand out the user name and a SecureString password. The
    /// second overload also receives initial values. SecureString implements IDisposable, so
    /// whoever receives one is responsible for disposing it.
    /// </summary>
    public interface ICredentialDialogService
    {
        bool ShowCredentialDialog(out string userName, out SecureString password);
        bool ShowCredentialDialog(string initialUserName, SecureString initialPassword, out string userName, out SecureString password);
    }

    /// <summary>
    /// Tightly coupled with a IDesignComponentContentProvider, provides access to the content of
    /// a design component in freeform text (see output format below for an example).
    /// </summary>
    /// <remarks>
    /// The result of a call to 'TryGetContent' (out string data) is any one of the following:
    ///
    /// 1) There are no tagged generics
    /// 2) There are one or more tagged generics and they each have one of the following tag name,
    ///    value pairs below:
    ///     {TagName, Value} - where '...' is a freeform text body token
    ///     {DesignCompIdTag, DesignComponentId} - the token is a link to another design component
    ///     {MetadataIdTag, AdapterMetadataId} - the token is adapter metadata
    ///     {AutomationIdsTag, AdapterMetadataId} - the token is adapter metadata
    /// </remarks>
    public interface IDesignComponentContentProvider
    {
        /// <summary>
        /// TryGetContent looks content up by design component id and TryGetContentByPath by path.
        /// Both return the text, in the tag format the remarks describe, through the out parameter.
        /// </summary>
        bool TryGetContent(string designCompId, out string data);
        bool TryGetContentByPath(string path, out string data);
    }
}
