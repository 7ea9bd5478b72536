/*
 * The core designer's service surface for building and editing an automation from code. Most block
 * factories come in pairs, one without coordinates and one taking x and y. Components are
 * addressed by ComponentIdentity, and blocks and links by integer part id. Beyond creating blocks
 * it links ports, deletes and replaces blocks, adds entry and exit parameters, clears or arranges
 * the automation, and handles comments, placeholders and autopilot selection.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;

namespace RaltaRix.Automation.Design.Services
{
    /// <summary>
    /// Represents the services provided by the core designer.
    /// </summary>
    public interface IAutomationDesigner
    {
        /// <summary>
        /// Identity of the automation being designed; IAutomationDesignerResolver looks up a
        /// designer by a ComponentIdentity.
        /// </summary>
        ComponentIdentity AutomationId { get; }
        IAutomator Automator { get; }
        AssetAutomationType AssetAutomationType { get; }
        /// <summary>
        /// Creates the specified component and adds it to the underlying container.
        /// </summary>
        /// <param name="componentType">The Type of component to create.</param>
        /// <param name="name">The component name.</param>
        /// <returns>An <see cref="IComponent"/> instance that represents the newly created component.</returns>
        IComponent CreateComponent(Type componentType, string name);
        /// <summary>
        /// RemoveBlock takes the block object itself, while DeleteBlock and DeleteLink take a part
        /// id and return a bool.
        /// </summary>
        void RemoveBlock(IConnectionBlock block);
        /// <summary>
        /// Takes an array of members at an x, y position and returns a list, so one call can yield
        /// several blocks.
        /// </summary>
        IList<IConnectionBlock> CreateComponentBlock(int x, int y, IComponent component, MemberInfo[] memberInfos);
        IConnectionBlock CreateComponentBlock(IComponent component, MemberInfo memberInfo);
        IConnectionBlock CreateComponentBlock(IComponent component, MemberInfo memberInfo, string subProperty);
        /// <summary>
        /// Invalid-member blocks can be made from a live component, or from just an id and an
        /// instance type.
        /// </summary>
        IConnectionBlock CreateInvalidMemberBlock(IComponent component, IConnectableHost host);
        IConnectionBlock CreateInvalidMemberBlock(ComponentIdentity id, Type instanceType, IConnectableHost host);
        /// <summary>
        /// Takes no component identity, only the declaring Type and the member.
        /// </summary>
        IConnectionBlock CreateBlockForStatic(Type type, MemberInfo memberInfo);
        /// <summary>
        /// The methodName and description parameters mirror IToDoMethodBlock's MethodName and
        /// Description.
        /// </summary>
        IConnectionBlock CreateToDoMethodBlock(string methodName, string description, MemberInfo memberInfo);
        /// <summary>
        /// parameterTypes identifies which constructor of typeToCreate is meant.
        /// </summary>
        IConnectionBlock CreateConstructorBlock(Type typeToCreate, string proxyName, Type[] parameterTypes);
        /// <summary>
        /// Entry and exit factories return their specific interfaces, so callers can add parameters
        /// without casting. The exit name is optional and defaults to null.
        /// </summary>
        IEntryPointBlock CreateEntryPointBlock();
        IEntryPointBlock CreateEntryPointBlock(int x, int y);
        IExitPointBlock CreateExitPointBlock(string name = null);
        IExitPointBlock CreateExitPointBlock(int x, int y, string name = null);
        IConnectionBlock CreateConnectableHostBlock(IConnectableHost connectableHost);
        /// <summary>
        /// Label blocks are created with an optional name, while jump blocks take the
        /// ComponentIdentity of a label.
        /// </summary>
        IConnectionBlock CreateLabelBlock(string labelName = null);
        IConnectionBlock CreateLabelBlock(int x, int y, string labelName = null);
        IStandardConnectionBlock CreateJumpBlock(ComponentIdentity labelId);
        IStandardConnectionBlock CreateJumpBlock(ComponentIdentity labelId, int x, int y);
        /// <summary>
        /// Method blocks are chosen by a component id plus a method name or MethodInfo, or by a
        /// name and a Type with no component id. Each form has an x, y variant.
        /// </summary>
        IConnectionBlock CreateMethodBlock(ComponentIdentity compId, string name);
        IConnectionBlock CreateMethodBlock(ComponentIdentity compId, MethodInfo methodInfo);
        IConnectionBlock CreateMethodBlock(int x, int y, ComponentIdentity compId, MethodInfo methodInfo);
        IConnectionBlock CreateMethodBlock(int x, int y, ComponentIdentity compId, string name);
        IConnectionBlock CreateMethodBlock(string name, Type type);
        IConnectionBlock CreateMethodBlock(int x, int y, string name, Type type);
        /// <summary>
        /// Unlike the earlier list overload, the component here is an untyped object and its
        /// identity is passed explicitly.
        /// </summary>
        IList<IConnectionBlock> CreateComponentBlock(int x, int y, object component, MemberInfo[] memberInfos, ComponentIdentity compId);
        /// <summary>
        /// Event and property blocks follow the same id-plus-name pattern; property blocks also
        /// accept a PropertyInfo.
        /// </summary>
        IEventBlock CreateEventBlock(ComponentIdentity compId, string name);
        IEventBlock CreateEventBlock(int x, int y, ComponentIdentity compId, string name);
        IConnectionBlock CreatePropertyBlock(ComponentIdentity compId, string name);
        IConnectionBlock CreatePropertyBlock(int x, int y, ComponentIdentity compId, string name);
        IConnectionBlock CreatePropertyBlock(ComponentIdentity compId, PropertyInfo propertyInfo);
        IConnectionBlock CreatePropertyBlock(int x, int y, ComponentIdentity compId, PropertyInfo propertyInfo);
        /// <summary>
        /// variableName and name are two separate strings passed alongside the variable's Type.
        /// </summary>
        IConnectionBlock CreateVariableBlock(ComponentIdentity compId, string variableName, Type type, string name);
        IConnectionBlock CreateVariableBlock(int x, int y, ComponentIdentity compId, string variableName, Type type, string name);
        /// <summary>
        /// Execution links join two blocks. Data links join named properties on two data blocks, a
        /// property to a port, or two ports directly.
        /// </summary>
        IAutomationLink CreateExecutionLink(IConnectionBlock fromBlock, IConnectionBlock toBlock);
        IAutomationLink CreateDataLink(IDataBlock fromBlock, IDataBlock toBlock, string fromProperty, string toProperty);
        IAutomationLink CreateDataLink(IDataBlock fromBlock, string fromProperty, IConnectionPort toPort);
        IAutomationLink CreateDataLink(IConnectionPort fromPort, IConnectionPort toPort);
        /// <summary>
        /// Part ids here are the same integer keys exposed as IConnectionBlock.PartID and used by
        /// GetLink.
        /// </summary>
        bool DeleteBlock(int partId);
        bool DeleteLink(int partId);
        /// <summary>
        /// Takes the host's id, the new instance id and a flag that controls whether a warning is
        /// shown.
        /// </summary>
        void Replace(ComponentIdentity connectableHostId, ComponentIdentity newInstanceId, bool showWarning);
        /// <summary>
        /// The same scrolling idea as IAutomationView, limited here to host ids and link part ids.
        /// </summary>
        bool ScrollToVisible(ComponentIdentity hostId, bool select);
        bool ScrollToVisible(int linkPartId, bool select);
        IAutomationLink GetLink(int partId);
        /// <summary>
        /// Input and output parameters are both added by name and Type.
        /// </summary>
        void AddInputParam(string paramName, Type paramType);
        void AddOutputParam(string paramName, Type paramType);
        IEnumerable<IConnectionBlock> GetBlocks();
        /// <summary>
        /// Returns ExitPoint models rather than blocks.
        /// </summary>
        ICollection<ExitPoint> GetExitPoints();
        /// <summary>
        /// Overload that takes a host id to select which blocks are returned.
        /// </summary>
        IEnumerable<IConnectionBlock> GetBlocks(ComponentIdentity hostId);
        IEnumerable<IEvaluationFitting> GetEvaluationFittings();
        void ClearAutomation();
        /// <summary>
        /// This overload also returns an entry point block through the out parameter.
        /// </summary>
        void ClearAutomation(out IConnectionBlock entryPointBlock);
        IAutomationLink CreateLink(IConnectionPort fromPort, IConnectionPort toPort);
        /// <summary>
        /// Both methods create a component at a document point, one from a toolbox item and one
        /// from an existing instance id, and return it as an untyped object.
        /// </summary>
        object CreateComponentFromToolbox(ToolboxItem toolboxItem, PointF docPoint);
        object CreateComponentFromObjectExplorer(ComponentIdentity instanceUniqueId, PointF docPoint);        
        /// <summary>
        /// Creates a block for the given member, starting from the given port.
        /// </summary>
        IConnectionBlock AddBlockFromBlueDot(IConnectionPort blueDotPort, MemberInfo memberInfo);
        /// <summary>
        /// addSupportingBlocks defaults to true.
        /// </summary>
        IConnectionBlock AddConnectableHost(Type connectableType, bool addSupportingBlocks = true);
        /// <summary>
        /// Placeholder blocks take the connectable type, the instance type and the member.
        /// </summary>
        IConnectionBlock AddPlaceholderBlock(Type connectableType, Type instanceType, MemberInfo memberInfo);        
        /// <summary>
        /// The AddTypeProxy overloads start from a port, a proxied Type, a Type with an incoming
        /// data port, or a port with a position, a proxy name and an autoLink flag.
        /// </summary>
        IConnectionBlock AddTypeProxy(IConnectionPort port);
        IConnectionBlock AddTypeProxy(Type proxiedType);
        IConnectionBlock AddTypeProxy(Type proxiedType, IConnectionPort incomingDataPort);
        IConnectionBlock AddTypeProxy(IConnectionPort port, Point position, string proxyName, bool autoLink);
        /// <summary>
        /// Quick-add accepts a toolbox item or a component identity at a document point and returns
        /// a bool.
        /// </summary>
        bool CreateQuickAddItem(ToolboxItem toolboxItem, PointF docPoint);
        bool CreateQuickAddItem(ComponentIdentity componentIdentity, PointF docPoint);
        /// <summary>
        /// ReplaceBlock and CanReplaceBlock work on the concrete ConnectionBlock; the check also
        /// sets isControlBlock through its out parameter.
        /// </summary>
        void ReplaceBlock(ConnectionBlock block);
        bool CanReplaceBlock(ConnectionBlock block, out bool isControlBlock);
        /// <summary>
        /// Removes the given data links, with transactionDescription supplying the transaction's
        /// text.
        /// </summary>
        void RemoveDataLinks(IEnumerable<AutomationLink> links, string transactionDescription);
        /// <summary>
        /// suppressChangeEvent defaults to false.
        /// </summary>
        void ArrangeBlocks(bool suppressChangeEvent=false);

        /// <summary>
        /// Updates the legacy unit tests.
        /// </summary>
        bool UpdateLegacyUnitTest();
        /// <summary>
        /// Places a comment at a document point and returns it as an ICommentBlock.
        /// </summary>
        ICommentBlock AddComment(string comment, System.Drawing.PointF docPoint);

        #region Placeholders
        /// <summary>
        /// Turns an existing concrete block into a placeholder.
        /// </summary>
        void ConvertToPlaceholder(ConnectionBlock block);
        #endregion

        #region Autopilot
        /// <summary>
        /// The autopilot selection is set as a float rectangle and queried through an
        /// AutopilotSelectionInfo model.
        /// </summary>
        void SetAutopilotSelectionBounds(System.Drawing.RectangleF bounds);
        Torrovio.RaltaRix.Design.Models.AutopilotSelectionInfo GetAutopilotSelectionInfo();
        #endregion

    }
}
