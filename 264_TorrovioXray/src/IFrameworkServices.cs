/*
 * Defines the contract through which Xray reaches a UI framework's controls: identity, names,
 * attributes, visibility, parent and child lookup, and geometry. Nearly every method takes the
 * framework's own control as a plain object, so each implementation must cast it itself. Lookups
 * that may produce nothing return a bool and hand the value through an out parameter.
 * AttributeTypesEnum and ContainerChildBehavior classify attributes and container children, and
 * GetAttributeValueDelegate mirrors GetAttributeValue with the services object passed in
 * explicitly.
 */
using Torrovio.Remoting;
using Torrovio.Xray.Deployment;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Xray
{
    /// <summary>
    /// Each single member is a distinct power of two, so values combine with | and are tested with
    /// &amp;; for example, Field | Property is 20.
    /// </summary>
    [Serializable, Flags]
    public enum AttributeTypesEnum
    {
        /// <summary>
        /// None is zero, so HasFlag(None) is true for every value; test for it by comparing the
        /// whole value with None.
        /// </summary>
        None                = 0,
        ControlTypeName     = 1,
        Event               = 2,
        Field               = 4,
        Synthetic           = 8,
        Property            = 16,
        TypeInfo            = 32,
        Custom              = 64,
        NestedType          = 128,
        Container           = 256,
        ContainerChild      = 512,
        Intrinsic           = 1024,

        // The sets the ControlIdentificationEngine updates.
        NotIntrinsics             = ControlTypeName | Event | Field | Synthetic | Property | TypeInfo | Custom | NestedType | Container | ContainerChild,
        /// <summary>
        /// Adds up to 4 + 8 + 16 + 64 + 1024 = 1116. It includes Intrinsic, unlike NotIntrinsics,
        /// which is every single flag except Intrinsic and so equals 1023.
        /// </summary>
        NotInRuntimeCacheExtended = Field | Synthetic | Property | Custom | Intrinsic   // read again from the instance, not the cached type data
    };

    /// <summary>
    /// Plain consecutive values without [Flags], so each one names a single behavior and is
    /// compared with ==.
    /// </summary>
    public enum ContainerChildBehavior
    {
        Static              = 0,
        Relative            = 1,
        Dynamic             = 2,
        Extra_Children      = 3     // ControlIdentificationEngine: the container has more children than ghosts
    }

    /// <summary>
    /// Takes the services instance as its first argument, so a handler can call back into the
    /// framework. Like GetAttributeValue, it reports success through the bool and delivers the
    /// value through attributeValue, but it has no attribute name parameter.
    /// </summary>
    public delegate bool GetAttributeValueDelegate(IFrameworkServices frameworkServices, object o, out object attributeValue);

    /// <summary>
    /// The attributes on each member are metadata only: they change nothing about how a call
    /// behaves and matter only to code that reads them by reflection.
    /// </summary>
    public interface IFrameworkServices
    {
        [SaveDefaultFrame("Name")]
        string FrameworkName { get; }

        [SaveDefaultFrame("TadPath")]
        string DefaultTadFileName { get; }

        [SaveDefaultFrame("NewTadPath")]
        string TemplateTadFileName { get; }

        [DesignMethod("Framework")]
        bool InDesign
        {
            get;
        }

        [DesignMethod("Config")]
        XrayOperationModes XrayOperationModes
        {
            get;
        }

        [DesignMethod("UIDetails")]
        string ContainerUniqueIdentifierNativePropertyName { get; }

        /// <summary>
        /// Marked Obsolete, so code compiled against it gets a warning; its DesignMethod name is
        /// empty, unlike every other member.
        /// </summary>
        [DesignMethod(""), Obsolete("This method will no longer return application specific techniques.")]
        HashSet<XrayTechniqueConfig> GetTechniqueConfigs();

        /// <summary>
        /// Three container identities sit side by side: this string key, the numeric id from
        /// GetAutomationObjectId and the IpcUri from GetUri. Each takes the framework's container
        /// object as it is.
        /// </summary>
        [DesignMethod("UIDetails")]
        string GetContainerUniqueIdentifier(
            [XrayParameterType("Container")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        /// <summary>
        /// This method and GetUri both list AttributeTypesEnum.Property with the name SyntheticId
        /// in DefaultMethodAttributes, while GetParent lists SyntheticParent.
        /// </summary>
        [DesignMethod("GetAutomationObjectId"), DefaultMethodAttributes(AttributeTypesEnum.Property, null, "SyntheticId")]
        ulong GetAutomationObjectId(
            [XrayParameterType("Container")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("GetUri"), DefaultMethodAttributes(AttributeTypesEnum.Property, null, "SyntheticId")]
        IpcUri GetUri(
            [XrayParameterType("Container")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("GetDefaultLabel")]
        string GetDefaultLabel(
            [ObjectInstanceDescription("Returned by GetTargetTypeName()")]
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("GetTargetTypeName")]
        string GetTargetTypeName(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        /// <summary>
        /// The bool tells whether attributeValue was filled, so callers check it before using the
        /// value.
        /// </summary>
        [DesignMethod("GetAttributeValue")]
        bool GetAttributeValue(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object o,
            string attributeName,
            out object attributeValue);

        /// <summary>
        /// Its DesignMethod lists both GetAttributeValue and GetPropertyValue, and its signature
        /// matches GetAttributeValue with a property name in place of an attribute name.
        /// </summary>
        [DesignMethod("GetAttributeValue", "GetPropertyValue")]
        bool GetPropertyValue(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object o,
            string propertyName,
            out object propertyValue);

        [DesignMethod("IsTopLevel")]
        bool IsTopLevel(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("IsContainer")]
        bool IsContainer(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("IsFrameworkContainer")]
        bool IsFrameworkContainer(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        /// <summary>
        /// Returns the type name through realTypeName together with a bool, unlike
        /// GetTargetTypeName, which returns the name directly.
        /// </summary>
        [DesignMethod("GetUnderlyingTypeName")]
        bool GetUnderlyingTypeName(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */,
            out string realTypeName);

        [DesignMethod("HasChildControls")]
        bool HasChildControls(
            [XrayParameterType("Container")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object container);

        /// <summary>
        /// One of three members scoped to IDE, Remote and Memory; these ExecutionScope values are
        /// joined with |, so they are combined as flags.
        /// </summary>
        [DesignMethod("GetChildControls", ExecutionScope.IDE | ExecutionScope.Remote | ExecutionScope.Memory)]
        object[] GetChildControls(
            [XrayParameterType("Container")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            [ParameterCategory("Input")]
            object container);

        [DesignMethod("GetParent"), DefaultMethodAttributes(AttributeTypesEnum.Property, null, "SyntheticParent")]
        object GetParent(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control /* container */);

        [DesignMethod("IsVisible")]
        bool IsVisible(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control);

        [DesignMethod("DeferToVisible")]
        void DeferToVisible(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object control);

        [DesignMethod("IsCompatible")]
        bool IsCompatible(
            Ghost ghost,
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object instance);

        [DesignMethod("NotifyTorrovioIdChanged")]
        void NotifyTorrovioIdChanged(
            Ghost ghost,
            int newTorrovioId);

        /// <summary>
        /// Severity uses System.Diagnostics.TraceLevel, whose values run Off, Error, Warning, Info
        /// and Verbose.
        /// </summary>
        [DesignMethod("NotifyXrayEvent")]
        void NotifyXrayEvent(
            string key,
            string description,
            System.Diagnostics.TraceLevel severity);

        /// <summary>
        /// Published under the DesignMethod name CompareState, while its C# name is ObjectToString.
        /// </summary>
        [DesignMethod("CompareState")]
        string ObjectToString(
            [XrayParameterType("object")]
            [XrayParameterProperty("Runtime/AttachedFrameworkIdentifier")]
            object o);

        /// <summary>
        /// Returns one rectangle per child, keyed by the child object, plus a width and a height
        /// through the out parameters.
        /// </summary>
        [DesignMethod("GetChildRects", ExecutionScope.IDE | ExecutionScope.Remote | ExecutionScope.Memory)]
        Dictionary<object, ControlRect> GetChildRects(object container, [XrayParameterType("S32")][XrayParameterDescription("Returned by reference.")] out int width, [XrayParameterType("S32")][XrayParameterDescription("Returned by reference.")] out int height);

        /// <summary>
        /// Like GetAttributeValue, reports success through the bool and returns the rectangle
        /// through rect.
        /// </summary>
        [DesignMethod("GetRect", ExecutionScope.IDE | ExecutionScope.Remote | ExecutionScope.Memory)]
        bool GetRect([XrayParameterType("VOID64")][XrayParameterDescription("Target framework identifier for ApplicationName/ApplicationName/XrayGuid.")] object instance, [XrayParameterType("ControlRect")][XrayParameterDescription("Returned by reference.")] out ControlRect rect);
    }
}
