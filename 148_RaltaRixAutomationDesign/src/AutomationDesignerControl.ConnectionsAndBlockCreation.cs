/*
 * Builds and removes blocks and links on the automation designer's diagram, and raises
 * notifications when link ends move between ports. Most block factories check their arguments,
 * look up the component by identity through the component index service, and pass through the
 * CreateComponentBlock overloads to one that converts view coordinates to document coordinates
 * before calling AddComponentToDocument. Link factories find the ports on the blocks and call
 * CreateLink. OnLinkPortChanged turns a change of link end into one disconnect and two connect
 * notifications, then raises LinkPortChanged. Design property changes are copied onto the view's
 * grid, snap, scale and position settings.
 */
using Northwoods.Go;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Runtime;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Attributes;
using System.ComponentModel.Design;
using System.ComponentModel;
using RaltaRix.Automation.Design.Services;
using Torrovio.RaltaRix.Design;
using Size = System.Drawing.Size;

namespace RaltaRix.Automation.Design;

public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
{
    #region IAutomationView Members

    /// <summary>
    /// When a drag leaves the control, both mNewHScrollBar and mNewVScrollBar are disabled.
    /// </summary>
    void AutomationDesignerControl_DragLeave(object sender, EventArgs e)
    {
        mNewHScrollBar.IsEnabled = false;
        mNewVScrollBar.IsEnabled = false;
    }

    // If the object sits at exactly the same position as another object in the document,
    // offset it slightly, then scroll it into view.
    private void AdjustPositionIfOverlap(
        GoObject goObject)
    {
        // Early exit for null objects
        if (goObject == null)
        {
            // A null object has no position to compare or scroll to, so the method stops here.
            return;
        }

        // Check for overlap with other objects
        foreach (GoObject go in mDocument.Objects)
        {
            // Don't check against the same object
            if (go == goObject)
            {
                // Skipping the object itself keeps it from matching its own position and always
                // being moved.
                continue;
            }

            // If the position is identical, adjust the position of the new object
            if (Math.Abs(go.Left - goObject.Left) == 0 &&
                Math.Abs(go.Top - goObject.Top) == 0)
            {
                // Only an exact match of both Left and Top counts, because the difference must be
                // zero. A block at 100,100 over another at 100,100 moves to 110,110. The loop goes
                // through the collection once, so later objects are compared with the new
                // position.
                goObject.Left = go.Left + 10;
                goObject.Top = go.Top + 10;
            }
        }

        // Ensure the object is visible
        ScrollRectangleToVisible(new RectangleF(goObject.Position, goObject.Size));
    }

    #endregion

    #region IConnectionService Members

    /// <summary>
    /// PortConnected is raised by OnPortConnected, including the two calls that OnLinkPortChanged
    /// makes for one change of link end.
    /// </summary>
    public event PortConnectionEventHandler PortConnected;

    /// <summary>
    /// PortDisconnected is raised by OnPortDisconnected, but only when both ports are known.
    /// </summary>
    public event PortDisconnectionEventHandler PortDisconnected;

    /// <summary>
    /// LinkRemoved is raised by OnLinkRemoved with the removed link.
    /// </summary>
    public event LinkEventHandler LinkRemoved;

    /// <summary>
    /// LinkPortChanged is raised at the end of OnLinkPortChanged, after any connect and disconnect
    /// events for that change.
    /// </summary>
    public event LinkEventHandler LinkPortChanged;

    /// <summary>
    /// disconnectingFromPort names the port this end was attached to before the move.
    /// OnLinkPortChanged passes null when the port did not move itself but gained a new partner.
    /// </summary>
    public void OnPortConnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort,
        ConnectionPort disconnectingFromPort)
    {
        // Unlike OnPortDisconnected, this does not require the ports to be non-null. Every call
        // raises the event if anyone is subscribed.
        if (PortConnected != null)
        {
            PortConnected(this, new PortConnectionEventArgs(link, port, otherPort, disconnectingFromPort));
        }
    }

    public void OnPortDisconnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort,
        ConnectionPort connectingToPort)
    {
        // If either port is null the event is not raised, because there is no complete pair to
        // report.
        if (port != null &&
            otherPort != null &&
            PortDisconnected != null)
        {
            PortDisconnected(this, new PortDisconnectionEventArgs(link, port, otherPort, connectingToPort));
        }
    }

    public void OnLinkPortChanged(AutomationLink link)
    {
        //Fire the port Connected/Disconnected events.
        if (link.SendPortConnectionEvents)
        {
            // These hold the end that moved and the end that stayed put, chosen from which kind of
            // port the link was previously attached to.
            ConnectionPort currentPort;
            ConnectionPort otherPort;

            //The previousFromPort is either the source or the target port.
            //Work out the current from port and the other port
            if (link.PreviousFromPort.InputPort)
            {
                // If the previous from-port was an input, the end that moved is the input side, so
                // TargetPort is the current port and SourcePort is the fixed partner. Otherwise
                // the roles are swapped.
                currentPort = link.TargetPort;
                otherPort = link.SourcePort;
            }
            else
            {
                currentPort = link.SourcePort;
                otherPort = link.TargetPort;
            }

            //Previous port is disconnecting.
            OnPortDisconnected(link, link.PreviousFromPort, otherPort, currentPort);

            //Current port has changed to connect to another.
            OnPortConnected(link, currentPort, otherPort, link.PreviousFromPort);

            //Other port has connected to a new port.
            OnPortConnected(link, otherPort, currentPort, null);
        }

        // LinkPortChanged is raised even when SendPortConnectionEvents is false. In that case only
        // the per-port notifications are left out.
        if (LinkPortChanged != null)
        {
            LinkPortChanged(this, new LinkEventArgs(link));
        }
    }

    public void OnLinkRemoved(AutomationLink link)
    {
        // The event is only raised; this method does not take the link out of the document.
        if (LinkRemoved != null)
        {
            LinkRemoved(this, new LinkEventArgs(link));
        }
    }

    #endregion

    #region Public Methods and Functions

    public void UpdateStyle()
    {
        // The parameterless form always passes true to the UpdateStyle(bool) overload.
        UpdateStyle(true);
    }

    #endregion

    #region Object member Implementations

    #region Private Methods

    private GoViewGridStyle ConvertAutomatorGridStyle(AutomationGridStyle automationGridStyle)
    {
        // None is the starting value, so any AutomationGridStyle value not listed below produces
        // no grid.
        var result = GoViewGridStyle.None;

        // Each case maps to the GoViewGridStyle member with the same name.
        switch (automationGridStyle)
        {
            case AutomationGridStyle.Cross:
                result = GoViewGridStyle.Cross;

                break;
            case AutomationGridStyle.None:
                result = GoViewGridStyle.None;

                break;
            case AutomationGridStyle.Dot:
                result = GoViewGridStyle.Dot;

                break;
            case AutomationGridStyle.Line:
                result = GoViewGridStyle.Line;

                break;
            case AutomationGridStyle.HorizontalLine:
                result = GoViewGridStyle.HorizontalLine;

                break;
            case AutomationGridStyle.VerticalLine:
                result = GoViewGridStyle.VerticalLine;

                break;
        }

        return result;
    }

    private void UpdateDesignProperty(string propName, object propValue)
    {
        // Unknown property names are ignored. Each known name casts propValue to a fixed type, so
        // a value of the wrong type throws InvalidCastException.
        switch (propName)
        {
            case "GridSize":
                // The grid cell size is a SizeF, so the integer Size is widened: 8x8 becomes
                // 8.0x8.0.
                var newSize = (Size)propValue;
                GridCellSize = new SizeF(newSize.Width, newSize.Height);

                break;
            case "SnapToGrid":
                if ((bool)propValue)
                {
                    // Turning snap on uses Jump for GridSnapDrag, and turning it off sets None. No
                    // other snap style is reachable from here.
                    GridSnapDrag = GoViewSnapStyle.Jump;
                }
                else
                {
                    GridSnapDrag = GoViewSnapStyle.None;
                }

                break;
            case "GridStyle":
                GridStyle = ConvertAutomatorGridStyle((AutomationGridStyle)propValue);

                break;
            case "DocumentScale":
                // propValue must be a boxed float. A boxed double or int fails the cast.
                DocScale = (float)propValue;

                break;
            case "DocumentPosition":
                DocPosition = (PointF)propValue;

                break;
            case "ShowDesignCompNames":
                // Changing this setting does not store a value. It resyncs the whole Document
                // instead.
                Resync(Document);

                break;
        }
    }

    #endregion

    #endregion

    #region ReSharper disable Members

    #region IAutomationDesigner Members

    #region Public Methods and Functions

    /// <summary>
    /// The ?. operator makes this null when mAutomator is null, rather than throwing.
    /// </summary>
    public ComponentIdentity AutomationId => ((IDesignComponent)mAutomator)?.UniqueId;

    /// <summary>
    ///     Create a connectable component that a user can
    ///     place onto a document.
    /// </summary>
    /// <param name="componentType">The Type of component to create.</param>
    /// <param name="name">The name of the component.</param>
    /// <returns>The instance of the created component.</returns>
    public IComponent CreateComponent(Type componentType, string name)
    {
        // Both arguments are checked before the designer host is called. An empty name is rejected
        // with the same ArgumentNullException as a null name.
        if (componentType == null)
        {
            throw new ArgumentNullException("componentType");
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException("name");
        }

        return DesignerHost.CreateComponent(componentType, name);
    }

    public void RemoveBlock(IConnectionBlock block)
    {
        if (block == null)
        {
            throw new ArgumentNullException("block");
        }

        // Removal goes through the document's RemoveBlock, not the generic Remove that DeleteBlock
        // uses.
        mDocument.RemoveBlock(block);
    }

    public IList<IConnectionBlock> CreateComponentBlock(int x, int y, IComponent component,
        MemberInfo[] memberInfos)
    {
        // This overload turns supporting blocks on and uses no sub-property.
        return CreateComponentBlock(x, y, component, memberInfos, true);
    }

    public IConnectionBlock CreateComponentBlock(
        IComponent component,
        MemberInfo memberInfo)
    {
        // This forwards an empty sub-property, so the single-member path matches the plain member.
        return CreateComponentBlock(component, memberInfo, string.Empty);
    }

    public IConnectionBlock CreateComponentBlock(
        IComponent component,
        MemberInfo memberInfo,
        string subProperty)
    {
        if (component == null)
        {
            throw new ArgumentNullException("component");
        }

        if (memberInfo == null)
        {
            throw new ArgumentNullException("memberInfo");
        }

        // A block made this way is placed at view point 0,0 with supporting blocks off.
        // FirstOrDefault takes the one entry of the list, which may be null.
        return
            CreateComponentBlock(0, 0, component, new[] { memberInfo }, false, subProperty)
                .FirstOrDefault();
    }

    public IList<IConnectionBlock> CreateComponentBlock(int x, int y, IComponent component,
        MemberInfo[] memberInfos, bool addSupportingBlocks)
    {
        // This forwards an empty sub-property to the overload that does the work.
        return CreateComponentBlock(x, y, component, memberInfos, addSupportingBlocks, string.Empty);
    }

    public IList<IConnectionBlock> CreateComponentBlock(int x, int y, IComponent component,
        MemberInfo[] memberInfos, bool addSupportingBlocks, string subProperty)
    {
        if (component == null)
        {
            throw new ArgumentNullException("component");
        }

        if (memberInfos == null)
        {
            throw new ArgumentNullException("memberInfos");
        }

        // The point is converted from view coordinates to document coordinates and then truncated
        // toward zero, so a converted 12.9,40.2 becomes 12,40.
        Point viewLocation = Point.Truncate(ConvertViewToDoc(new Point(x, y)));

        // The unique ID comes from the component's extended property, and the type comes from the
        // instance itself. The other arguments are passed through unchanged.
        var newPart = AddComponentToDocument(component,
            ExtendedProperty.GetUniqueId(component),
            Reflector.GetTypeFromInstance(component, false),
            memberInfos,
            subProperty,
            viewLocation,
            false,
            true,
            null,
            addSupportingBlocks);

        // The returned part is wrapped in a GoCollection only so LINQ can keep it if it is an
        // IConnectionBlock.
        var resultParts = new GoCollection();
        resultParts.Add(newPart);

        // DefaultIfEmpty means a part that is not an IConnectionBlock gives a list with one null
        // entry, not an empty list. Callers check the count and then cast the first entry.
        return resultParts.Where(b => b is IConnectionBlock).Cast<IConnectionBlock>().DefaultIfEmpty().ToList();
    }

    public IConnectionBlock CreateInvalidMemberBlock(IComponent component, IConnectableHost host)
    {
        if (component == null)
        {
            throw new ArgumentNullException("component");
        }

        if (host == null)
        {
            throw new ArgumentNullException("host");
        }

        // The live component is passed as the instance, and its ID and type are read from it.
        return InternalCreateInvalidMemberBlock(component,
            ExtendedProperty.GetUniqueId(component),
            Reflector.GetTypeFromInstance(component, false),
            host);
    }

    public IConnectionBlock CreateInvalidMemberBlock(ComponentIdentity id, Type instanceType, IConnectableHost host)
    {
        if (instanceType == null)
        {
            throw new ArgumentNullException("instanceType");
        }

        if (host == null)
        {
            throw new ArgumentNullException("host");
        }

        // No instance is available on this path, so null is passed. The caller supplies the ID and
        // type directly, and the ID is not checked.
        return InternalCreateInvalidMemberBlock(null, id, instanceType, host);
    }

    /// <summary>
    ///     Internal helper to create the invalid block, the instance here may be the actual component or null if it was not available.
    /// </summary>
    private IConnectionBlock InternalCreateInvalidMemberBlock(object instance, ComponentIdentity instanceUniqueId,
        Type instanceType,
        IConnectableHost host)
    {
        // The block is placed at the document point under the view's top-left corner, truncated to
        // whole units.
        Point viewLocation = Point.Truncate(ConvertViewToDoc(new Point(0, 0)));

        // Only the instance, identity, type, location and host vary. There are no member infos,
        // the sub-property is empty, and the last flag is false.
        var newPart = AddInvalidMemberBlockToDocument(instance,
            instanceUniqueId,
            instanceType,
            null, string.Empty,
            viewLocation, false, true, null,
            host, false);

        // The as cast gives null rather than throwing if the created part is not an
        // IConnectionBlock.
        return newPart as IConnectionBlock;
    }

    public IConnectionBlock CreateBlockForStatic(Type type, MemberInfo memberInfo)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (memberInfo == null)
        {
            throw new ArgumentNullException("memberInfo");
        }

        // A static member has no instance, so the component is null, the identity is Empty, and
        // the block is placed at Point.Empty.
        var newPart = AddComponentToDocument(null,
            ComponentIdentity.Empty,
            type,
            new[] { memberInfo },
            null,
            Point.Empty,
            false);

        return newPart as IConnectionBlock;
    }

    public IConnectionBlock CreateToDoMethodBlock(string methodName, string description,
        MemberInfo memberInfo)
    {
        if (string.IsNullOrWhiteSpace(methodName))
        {
            throw new ArgumentNullException("methodName");
        }

        // The block type is found by full name through the type resolution service. memberInfo is
        // not checked for null and is wrapped as given.
        var newPart = AddComponentToDocument(null,
            ComponentIdentity.Empty,
            mTypeResolutionService.GetType("RaltaRix.Automation.ConnectableToDoMethod"),
            new[] { memberInfo }, null, Point.Empty, false, true, "To Do", true);

        var toDoBlock = (ToDoMethodBlock)newPart;
        toDoBlock.MethodName = methodName;
        toDoBlock.UpdateDescription(description);

        return toDoBlock;
    }

    public IConnectionBlock CreateConstructorBlock(Type typeToCreate, string proxyName, Type[] parameterTypes)
    {
        var constructor = new ConnectableConstructor();
        // The constructor component gets a new site built from the Automator's site as the service
        // provider, using that site's container.
        constructor.Site = new ComponentSite(constructor, string.Empty, (IServiceProvider)((IComponent)Automator).Site,
            ((IComponent)Automator).Site.Container);
        constructor.ConstructType = typeToCreate;


        MemberInfo[] members;

        // Value types get an empty member list, so no constructor is chosen for them.
        if (typeToCreate.IsValueType)
        {
            members = [];
        }
        else
        {
            var ctors =
                typeToCreate.GetConstructors(
                    BindingFlags.Instance | BindingFlags.Public);

            // Only the parameter count is compared, not the parameter types. With parameterTypes
            // of length 2, the first public instance constructor that has two parameters is taken,
            // whichever it is.
            var ctor = ctors.FirstOrDefault(c => c.GetParameters().Length == parameterTypes.Length);
            if (ctor == null)
            {
                // If no public instance constructor has the requested number of parameters, an
                // ApplicationException names the type.
                throw new ApplicationException("Could not find matching constructor for type: " +
                                               typeToCreate.FullName);
            }

            members = [ctor];
        }

        // The direct cast throws if AddComponentToDocument does not return a ConstructorBlock. The
        // block goes at the default Point.
        var constructorBlock = (ConstructorBlock)AddComponentToDocument(constructor,
            constructor.UniqueId,
            typeof(ConnectableConstructor),
            members,
            string.Empty,
            default,
            false,
            false);

        // The label shows proxyName, which is set after the block is added to the document.
        constructorBlock.Label.Text = proxyName;

        return constructorBlock;
    }

    public IEntryPointBlock CreateEntryPointBlock()
    {
        // With no coordinates given, the entry point goes at view point 0,0.
        return CreateEntryPointBlock(0, 0);
    }

    /// <summary>
    ///     Creates a designtime block and adds it to the document.
    /// </summary>
    /// <param name="x">Location X</param>
    /// <param name="y">Location Y</param>
    /// <param name="component">The component to use to create the block.</param>
    /// <param name="memberInfos">The list of members that this block should represent i.e. properties, methods or events</param>
    ///     <param name="compId">The unique id of the component - this is typically grabbed from the design toolbox.</param>
    /// <returns>Returns a list of IConnectionBlocks matching the requested members.</returns>
    public IList<IConnectionBlock> CreateComponentBlock(int x, int y, object component, MemberInfo[] memberInfos,
        ComponentIdentity compId)
    {
        if (component == null)
        {
            throw new ArgumentNullException("component");
        }

        // An empty array is rejected here just like a null one, unlike the IComponent overload,
        // which accepts an empty array.
        if (memberInfos == null || !memberInfos.Any())
        {
            throw new ArgumentNullException("memberInfos");
        }

        // The caller's compId is used as given rather than read from the component, so it must
        // already identify that component.
        if (compId == null)
        {
            throw new ArgumentNullException("compId");
        }

        // The same view-to-document conversion and truncation as the IComponent overload.
        var viewLocation = Point.Truncate(ConvertViewToDoc(new Point(x, y)));

        var newPart = AddComponentToDocument(component,
            compId,
            Reflector.GetTypeFromInstance(component, false),
            memberInfos,
            string.Empty,
            viewLocation,
            false,
            true);

        var resultParts = new GoCollection();
        resultParts.Add(newPart);

        // As in the IComponent overload, a part that is not a block gives a one-entry list holding
        // null.
        return resultParts.Where(b => b is IConnectionBlock).Cast<IConnectionBlock>().DefaultIfEmpty().ToList();
    }

    public IEventBlock CreateEventBlock(ComponentIdentity compId, string name)
    {
        // This places the event block at view point 0,0.
        return CreateEventBlock(0, 0, compId, name);
    }

    public IEntryPointBlock CreateEntryPointBlock(int x, int y)
    {
        // The point is passed to AddEntryPoint as given, with no conversion to document
        // coordinates in this method.
        return AddEntryPoint(new Point(x, y));
    }

    public IExitPointBlock CreateExitPointBlock(string name = null)
    {
        return CreateExitPointBlock(0, 0, name);
    }

    public IExitPointBlock CreateExitPointBlock(int x, int y, string name)
    {
        // name may be null. It is passed to AddExitPoint without checking.
        return AddExitPoint(new Point(x, y), name);
    }

    public IConnectionBlock CreateConnectableHostBlock(IConnectableHost connectableHost)
    {
        // The block is created against the Automator's site.
        return CreateBlock(connectableHost, ((IComponent)Automator).Site);
    }

    public IConnectionBlock CreateLabelBlock(string labelName = null)
    {
        return CreateLabelBlock(0, 0, labelName);
    }

    public IConnectionBlock CreateLabelBlock(int x, int y, string labelName = null)
    {
        // The cast to LabelBlock throws if AddLabelHost returns another kind of part.
        return (LabelBlock)AddLabelHost(new Point(x, y), labelName);
    }

    public IStandardConnectionBlock CreateJumpBlock(ComponentIdentity labelId)
    {
        return CreateJumpBlock(labelId, 0, 0);
    }

    public IStandardConnectionBlock CreateJumpBlock(ComponentIdentity labelId, int x, int y)
    {
        // Both a null and an Empty identity are rejected, because a jump must point at a label.
        if (ComponentIdentity.IsNullOrEmpty(labelId))
        {
            throw new ArgumentNullException("labelId");
        }

        // The cast to JumpBlock throws if AddJump returns another kind of part.
        return (JumpBlock)AddJump(labelId, new Point(x, y));
    }

    public IConnectionBlock CreateMethodBlock(ComponentIdentity compId, string name)
    {
        return CreateMethodBlock(0, 0, compId, name);
    }

    public IConnectionBlock CreateMethodBlock(int x, int y, ComponentIdentity compId, string name)
    {
        // A missing component index service throws ServiceNotAvailableException, but an unknown
        // component ID only traces an error and returns null.
        if (mCompIndexService == null)
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        var component = mCompIndexService.GetInstance(compId);
        if (component == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateMethodBlock)}() - Cannot not create block. Component with ID: {compId} not found.");
            return null;
        }

        // The method is looked up by name on the live component. If the as cast below gives null,
        // the next overload throws ArgumentNullException.
        var methodInfo = Reflector.GetMethod(name, component);

        return CreateMethodBlock(x, y, compId, methodInfo as MethodInfo);
    }

    public IConnectionBlock CreateMethodBlock(ComponentIdentity compId, MethodInfo methodInfo)
    {
        return CreateMethodBlock(0, 0, compId, methodInfo);
    }

    public IConnectionBlock CreateMethodBlock(int x, int y, ComponentIdentity compId, MethodInfo methodInfo)
    {
        if (mCompIndexService == null)
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        if (methodInfo == null)
        {
            throw new ArgumentNullException("methodInfo");
        }

        var component = mCompIndexService.GetInstance(compId);
        if (component == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateMethodBlock)}() - Cannot not create block. Component with ID: {compId} not found.");
            return null;
        }

        // Supporting blocks are turned off, so the result holds only the requested member's block.
        IList<IConnectionBlock> blocks = CreateComponentBlock(x, y, component, new[] { methodInfo }, false);
        if (blocks != null && blocks.Count > 0)
        {
            // The as cast means a first block that is not a MethodBlock gives null.
            return blocks[0] as MethodBlock;
        }

        return null;
    }

    public IConnectionBlock CreateMethodBlock(string name, Type type)
    {
        return CreateMethodBlock(0, 0, name, type);
    }

    public IConnectionBlock CreateMethodBlock(int x, int y, string name, Type type)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException("name");
        }

        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        // Service methods are not tied to a placed component, so the identity stays Empty.
        var compId = ComponentIdentity.Empty;

        // Only service types are handled. For any other type, or when no service type is found,
        // the method returns null.
        if (ServiceTypeHelper.IsServiceType(type, out var serviceType))
        {
            if (serviceType != null)
            {
                // The member is resolved through the recorder bridge by type and name, and
                // serviceType is passed as the component object.
                var methodInfo = mAutomationRecorderBridge.GetMemberInfo(type, name);
                IList<IConnectionBlock> blocks = CreateComponentBlock(x, y, serviceType, new[] { methodInfo }, compId);
                if (blocks != null && blocks.Count > 0)
                {
                    return blocks[0] as MethodBlock;
                }
            }
        }

        return null;
    }

    public IEventBlock CreateEventBlock(int x, int y, ComponentIdentity compId, string name)
    {
        if (mCompIndexService == null)
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        var component = mCompIndexService.GetInstance(compId);
        if (component == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateEventBlock)}() - Cannot not create block. Component with ID: {compId} not found.");
            return null;
        }

        // The member service comes from the component's own site. The event is matched by exact
        // name.
        var memberService = component.Site.GetService<IMemberService>(true);
        // First throws InvalidOperationException when the component has no event with this name,
        // unlike the null returns used for a missing component.
        var eventInfo = memberService.GetEvents(component, MemberFlags.None)
            .First(m => m.Name == name);

        // This overload leaves supporting blocks turned on, unlike the method-block path.
        IList<IConnectionBlock> blocks = CreateComponentBlock(x, y, component, new MemberInfo[] { eventInfo });
        if (blocks != null && blocks.Count > 0)
        {
            return blocks[0] as EventBlock;
        }

        return null;
    }

    public IConnectionBlock CreatePropertyBlock(ComponentIdentity compId, string name)
    {
        return CreatePropertyBlock(0, 0, compId, name);
    }

    /// <summary>
    ///     Creates a property block given the specified component name and property name. The match for the name is case sensitive.
    /// </summary>
    /// <param name="compId">The id for the required component.</param>
    /// <param name="name">The name of the property.</param>
    /// <exception cref="ApplicationException">
    ///     Could not find property named: ' + name + '
    /// </exception>
    public IConnectionBlock CreatePropertyBlock(int x, int y, ComponentIdentity compId, string name)
    {
        if (mCompIndexService == null)
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        var component = mCompIndexService.GetInstance(compId);
        if (component == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreatePropertyBlock)}() - Cannot not create block. Component with ID: {compId} not found.");
            return null;
        }

        // A missing property throws ApplicationException, while a missing component only traces
        // and returns null.
        var propertyInfo = Reflector.GetProperty(name, component);
        if (propertyInfo == null)
        {
            throw new ApplicationException("Could not find property named: '" + name + "'");
        }

        return CreatePropertyBlock(x, y, compId, propertyInfo);
    }

    public IConnectionBlock CreatePropertyBlock(ComponentIdentity compId, PropertyInfo propertyInfo)
    {
        return CreatePropertyBlock(0, 0, compId, propertyInfo);
    }

    public IConnectionBlock CreatePropertyBlock(int x, int y, ComponentIdentity compId, PropertyInfo propertyInfo)
    {
        if (propertyInfo == null)
        {
            throw new ArgumentNullException("propertyInfo");
        }

        if (mCompIndexService == null)
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        var component = mCompIndexService.GetInstance(compId);
        if (component == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreatePropertyBlock)}() - Cannot not create block. Component with ID: {compId} not found.");
            return null;
        }

        // Supporting blocks are turned on, and the first block is returned only if it is a
        // ConnectionBlock.
        IList<IConnectionBlock> blocks = CreateComponentBlock(x, y, component, new[] { propertyInfo });
        if (blocks != null && blocks.Count > 0)
        {
            return blocks[0] as ConnectionBlock;
        }

        return null;
    }

    public IConnectionBlock CreateVariableBlock(ComponentIdentity compId, string variableName, Type type, string name)
    {
        return CreateVariableBlock(0, 0, compId, variableName, type, name);
    }

    public IConnectionBlock CreateVariableBlock(int x, int y, ComponentIdentity compId, string variableName, Type type,
        string name)
    {
        if (string.IsNullOrEmpty(variableName))
        {
            throw new ArgumentNullException("variableName");
        }

        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException("name");
        }

        // If no component ID is given, a new variable component is created. Its type is looked up
        // from the requested value type in the recording parameter type service's mapping.
        if (ComponentIdentity.IsNullOrEmpty(compId))
        {
            var venueVariableService =
                ((IDesignComponent)this.mAutomator).ServiceContainer
                .GetService<IRecordingParameterTypeService>(true);
            // The mapping is copied into a local dictionary before the lookup.
            var dictionary = new Dictionary<Type, Type>(venueVariableService.TypeToVariableTypeDictionary);

            // A value type with no variable component type returns null without creating anything.
            if (!dictionary.TryGetValue(type, out var variableComponentType))
            {
                return null;
            }

            var newComponent = mDesignerHost.CreateComponent(variableComponentType, variableName);
            if (newComponent == null)
            {
                return null;
            }

            // ApplyScope runs before the unique ID is read. If the component has no UniqueId
            // extended property, the ID falls back to Empty.
            ApplyScope(newComponent);
            compId = (ComponentIdentity)ExtendedProperty.GetValue(newComponent, ExtendedProperty.UniqueId,
                ComponentIdentity.Empty);
        }

        // name is the property of the variable component that the block exposes. A name that is
        // not found raises the ApplicationException from CreatePropertyBlock.
        return CreatePropertyBlock(x, y, compId, name);
    }

    public IAutomationLink CreateExecutionLink(IConnectionBlock fromBlock, IConnectionBlock toBlock)
    {
        if (fromBlock == null)
        {
            throw new ArgumentNullException("fromBlock");
        }

        if (toBlock == null)
        {
            throw new ArgumentNullException("toBlock");
        }

        // Each block's default execution port is used. The display name is only for the trace
        // message, and the ?. operator keeps it from throwing when the host is missing.
        if (fromBlock.DefaultExecutionOutPort == null)
        {
            var displayName = ((BaseConnectable)fromBlock.ConnectableHost)?.DisplayName;

            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateExecutionLink)}() - Cannot create link.  {nameof(fromBlock)} has no execution out port. DisplayName: {displayName}");
            return null;
        }

        if (toBlock.DefaultExecutionInPort == null)
        {
            var displayName = ((BaseConnectable)toBlock.ConnectableHost)?.DisplayName;
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateExecutionLink)}() - Cannot create link.  {nameof(toBlock)} has no execution in port. DisplayName: {displayName}");
            return null;
        }

        // The as cast gives null if CreateLink returns something other than an AutomationLink.
        return CreateLink(fromBlock.DefaultExecutionOutPort, toBlock.DefaultExecutionInPort) as AutomationLink;
    }

    public IAutomationLink CreateDataLink(IDataBlock fromBlock, IDataBlock toBlock, string fromProperty, string toProperty)
    {
        if (fromBlock == null)
        {
            throw new ArgumentNullException("fromBlock");
        }

        if (toBlock == null)
        {
            throw new ArgumentNullException("toBlock");
        }

        if (string.IsNullOrWhiteSpace(fromProperty))
        {
            throw new ArgumentNullException("fromProperty");
        }

        if (string.IsNullOrWhiteSpace(toProperty))
        {
            throw new ArgumentNullException("toProperty");
        }

        // The target port is looked up with true and the source port with false in the other
        // overload. A missing target port traces and returns null.
        var toPort = toBlock.GetDataPort(toProperty, true);
        if (toPort == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateDataLink)}() - Cannot create link.  {nameof(toBlock)} has no data in port for property: {toProperty}");
            return null;
        }

        return CreateDataLink(fromBlock, fromProperty, toPort);
    }

    public IAutomationLink CreateDataLink(IDataBlock fromBlock, string fromProperty, IConnectionPort toPort)
    {
        if (fromBlock == null)
        {
            throw new ArgumentNullException("fromBlock");
        }

        if (string.IsNullOrWhiteSpace(fromProperty))
        {
            throw new ArgumentNullException("fromProperty");
        }

        if (toPort == null)
        {
            throw new ArgumentNullException("toPort");
        }

        // A missing source port traces an error and returns null rather than throwing.
        var fromPort = fromBlock.GetDataPort(fromProperty, false);
        if (fromPort == null)
        {
            Diagnostic.TraceError(TraceCategory.AUTOMATION,
                $"{nameof(AutomationDesignerControl)}.{nameof(CreateDataLink)}() - Cannot create link.  {nameof(fromBlock)} has no data in port for property: {fromProperty}");
            return null;
        }

        return CreateLink(fromPort, toPort) as AutomationLink;
    }

    public IAutomationLink CreateDataLink(IConnectionPort fromPort, IConnectionPort toPort)
    {
        // The ports are passed straight to CreateLink with no null checks here.
        return CreateLink(fromPort, toPort);
    }

    /// <summary>
    ///     Deletes a block from the document.
    /// </summary>
    /// <param name="partId">The unique ID for the AutomationBlock.</param>
    public bool DeleteBlock(int partId)
    {
        // The part ID is looked up in the document. Unknown IDs give false rather than an
        // exception.
        var part = mDocument.FindPartID(partId) as GoObject;

        if (part == null)
        {
            return false;
        }

        // Only connection blocks can be deleted this way. A link's part ID also gives false.
        if (!(part is IConnectionBlock))
        {
            return false;
        }

        // The result is whatever the document's Remove reports.
        return mDocument.Remove(part);
    }

    public bool DeleteLink(int partId)
    {
        var part = mDocument.FindPartID(partId) as GoObject;

        if (part == null)
        {
            return false;
        }

        // Only AutomationLink parts are removed here. A block's part ID gives false.
        if (!(part is AutomationLink))
        {
            return false;
        }

        return mDocument.Remove(part);
    }

    #endregion

    #endregion

    #endregion
}
