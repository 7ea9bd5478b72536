/*
 * Exposes a DevExpress nav bar control through the virtual tree view interface, reading and
 * writing its groups and item links by reflection instead of through typed references. Tree nodes
 * are item links, identified by the ids the broker gives them. The root (id 0) has as its children
 * every item link of every group in one flat list, so the tree has two levels, and the groups
 * never appear as nodes themselves. Each interface method first resolves the control or the link
 * through the broker with the Verify helpers, which throw when an id is unknown. It then gets or
 * sets properties through Utilities and traces a warning on failure instead of throwing.
 * SubscribeToEvents attaches OnLinkClicked to the control's LinkClicked event, and
 * OnHandleDestroyed releases every link from the broker before the base cleanup runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Expand, collapse and expansion state all act on the group that owns a link, because a link
    /// has no expansion of its own.
    /// </summary>
    public class NavBarControlTranslator : BaseControlTranslator, IVirtualTreeView, IVirtualControl
    {
        /// <summary>
        /// Compared with the runtime type's FullName, so only this exact type is supported and a
        /// derived type is not; it also serves as the object name in the error traces of
        /// VerifyNavBarControl.
        /// </summary>
        private const string NAV_BAR_CONTROL = "DevExpress.XtraNavBar.NavBarControl";
        private const string NAV_BAR_ITEM_LINK = "DevExpress.XtraNavBar.NavBarItemLink";
        /// <summary>
        /// {0} takes the calling method's name and {1} the property, method or step that could not
        /// be read or done.
        /// </summary>
        private const string LOG_MESSAGE = "DevExpress.NavBarControlTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Within this class only NodeClicked and NodeSelected are raised, by name through
        /// ThrowEvent from OnLinkClicked.
        /// </summary>
        public event VirtualTreeEventDelegate NodeClicked;
        public event VirtualTreeEventDelegate NodeDoubleClicked;
        public event VirtualTreeEventDelegate NodeSelected;
        public event VirtualTreeStructureEventDelegate NodeChildAdded;
        public event VirtualTreeStructureEventDelegate NodeChildRemoved;
        public event VirtualTreeStructureEventDelegate NodesChanged;

        public NavBarControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #region IObjectTranslator members

        /// <summary>
        /// o must not be null, since its type is read without a check.
        /// </summary>
        public override bool Supports(object o)
        {
            bool supported;
            if (o.GetType().FullName == NAV_BAR_CONTROL)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "DevExpress.NavBarControlTranslator.Supports '{0}'", NAV_BAR_CONTROL);
                supported = true;
            }
            else
                supported = false;
            return supported;
        }

        /// <summary>
        /// Returns the assembly-qualified name of the virtual interface for a supported control,
        /// and an empty string otherwise.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            string result;
            if (Supports(o))
                result = "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces";
            else
                result = string.Empty;
            return result;
        }

        /// <summary>
        /// Like VirtualInterfaceTypeName, but names the target type; an unsupported object gives an
        /// empty string.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            string result;
            if (Supports(o))
                result = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual";
            else
                result = string.Empty;
            return result;
        }

        #endregion

        #region IVirtualTreeView Members

        /// <summary>
        /// Reports the Expanded flag of the link's group, so every link in one group gives the same
        /// answer; a missing group or flag yields false. An unknown node id throws from
        /// VerifyNavBarItemLink before any property is read.
        /// </summary>
        public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            bool result;
            object itemLink = VerifyNavBarItemLink(nodeId, "IsNodeExpanded");

            if (!(Utilities.GetProperty(itemLink, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeExpanded", "'Group'");
                result = false;
            }
            else
            {
                // The cast assumes Expanded holds a boolean; any other value type would throw
                // here.
                if (Utilities.GetProperty(instance, null, "Expanded", out object expanded, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && expanded != null)
                    result = (bool)expanded;
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeExpanded", "'Expanded'");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares the broker id of the control's SelectedLink with the node id. With no selected
        /// link the result is false, even for the root id 0.
        /// </summary>
        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            bool result;
            object navBar = VerifyNavBarControl(o, "IsNodeSelected");

            if (!(Utilities.GetProperty(navBar, null, "SelectedLink", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeSelected", "'SelectedLink'");
                result = false;
            }
            else
            {
                ulong objectId = Broker.GetObjectId(instance);
                result = objectId == nodeId.Id;
            }
            return result;
        }

        /// <summary>
        /// Returns default(TreeNodeId) when the control has no selected link; otherwise it wraps
        /// the broker id of the selected link, the same id that GetChildren hands out for that
        /// link.
        /// </summary>
        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            TreeNodeId result;
            object navBar = VerifyNavBarControl(o, "GetSelectedNode");

            if (!(Utilities.GetProperty(navBar, null, "SelectedLink", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedNode", "'SelectedLink'");
                result = default(TreeNodeId);
            }
            else
            {
                ulong objectId = Broker.GetObjectId(instance);
                result = new TreeNodeId(objectId);
            }
            return result;
        }

        /// <summary>
        /// The node text is the link's ItemName property; a null value gives an empty string, and a
        /// non-string value would make the cast throw.
        /// </summary>
        public string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            string result;
            object itemLink = VerifyNavBarItemLink(nodeId, "GetNodeText");

            if (!(Utilities.GetProperty(itemLink, null, "ItemName", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetNodeText", "'ItemName'");
                result = string.Empty;
            }
            else
                result = (string)instance;
            return result;
        }

        /// <summary>
        /// Collapsing sets Expanded to false on the owning group, which hides all of that group's
        /// links, not just this one.
        /// </summary>
        public void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object itemLink = VerifyNavBarItemLink(nodeId, "Collapse");
            if (Utilities.GetProperty(itemLink, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null)
            {
                if (!Utilities.SetProperty(instance, false, null, "Expanded"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Collapse", "'Expanded'");
            }
            else
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Collapse", "'Group'");
        }

        /// <summary>
        /// The group is expanded first and the link is then made visible. The two sets are
        /// independent: a failure in one is traced and the other is still attempted.
        /// </summary>
        public void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object itemLink = VerifyNavBarItemLink(nodeId, "EnsureVisible");

            if (!(Utilities.GetProperty(itemLink, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Group'");
            else
            {
                if (!Utilities.SetProperty(instance, true, null, "Expanded"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Expanded'");

                if (!Utilities.SetProperty(itemLink, true, null, "Visible"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Visible'");
            }
        }

        /// <summary>
        /// Sets Expanded to true on the link's group; when the group cannot be read, nothing is
        /// set.
        /// </summary>
        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object itemLink = VerifyNavBarItemLink(nodeId, "Expand");

            if (!(Utilities.GetProperty(itemLink, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Expand", "'Group'");
            else if (!Utilities.SetProperty(instance, true, null, "Expanded"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Expand", "'Expanded'");
        }

        /// <summary>
        /// Calls the link's public PerformClick by reflection with no arguments; a failed lookup or
        /// call is only traced.
        /// </summary>
        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object itemLink = VerifyNavBarItemLink(nodeId, "PerformClick");
            if (!Utilities.InvokeMethod(itemLink, null, "PerformClick", out object uri, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "PerformClick", "'PerformClick'");
        }

        /// <summary>
        /// Both nodes are resolved first, so an unknown control id or node id throws before
        /// anything changes. ActiveGroup is set before SelectedLink, so the link's group is the
        /// active one when it is selected. A missing group is traced but does not stop the method;
        /// both sets are still attempted.
        /// </summary>
        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object navBar = VerifyNavBarControl(o, "Select");
            object itemLink = VerifyNavBarItemLink(nodeId, "Select");
            if (!(Utilities.GetProperty(itemLink, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'Group'");

            if (!Utilities.SetProperty(navBar, instance, null, "ActiveGroup"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'ActiveGroup'");

            if (!Utilities.SetProperty(navBar, itemLink, null, "SelectedLink"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'SelectedLink'");
        }

        /// <summary>
        /// Only the root id 0 has children: the links of all groups, flattened in group order. For
        /// example, group A with links A1 and A2 and group B with link B1 give [A1, A2, B1]. Any
        /// other id returns an empty array, so every link is a leaf. Failures return whatever has
        /// been gathered so far.
        /// </summary>
        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            List<TreeNodeId> children = new List<TreeNodeId>();
            if (nodeId.Id == 0UL)
            {
                object navBar = VerifyNavBarControl(o, "GetChildren");
                bool hasGroups = Utilities.GetProperty(navBar, null, "Groups", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);

                if (!(hasGroups && instance != null))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetChildren", "'Groups'");
                    return children.ToArray();
                }

                // Groups must be enumerable as an ICollection; any other type ends the walk with
                // an empty result.
                if (!(instance is ICollection groups))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetChildren", "Conversion as ICollection failed");
                    return children.ToArray();
                }

                foreach (var group in groups)
                {
                    // A group whose ItemLinks cannot be read ends the whole walk, so later groups
                    // are skipped and only the earlier groups' links are returned.
                    if (!(Utilities.GetProperty(group, null, "ItemLinks", out object itemLinks, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && itemLinks != null))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetChildren", "'ItemLinks'");
                        return children.ToArray();
                    }

                    if (!(itemLinks is ICollection links))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetChildren", "Conversion as ICollection failed");
                        return children.ToArray();
                    }

                    foreach (object itemLink in links)
                    {
                        // The broker id becomes the node id, and VerifyNavBarItemLink maps it back
                        // to the link through GetObjectFromId in later calls.
                        ulong objectId = Broker.GetObjectId(itemLink);
                        TreeNodeId item = new TreeNodeId(objectId);
                        children.Add(item);
                    }
                }
            }
            return children.ToArray();
        }

        // A nav bar item link is clicked as a whole: where on the link does not matter.
        public void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            // x and y are ignored; the click goes through the same reflection call as
            // PerformClick.
            PerformClick(ref o, ref nodeId);
        }

        // A nav bar item link only answers a click (NavBarItemLink.PerformClick).
        public void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            throw new NotSupportedException();
        }

        public void PerformDoubleClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Right clicks and context menus are not offered for links either, so these calls always
        /// throw NotSupportedException.
        /// </summary>
        public void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            throw new NotSupportedException();
        }

        public void PerformRightClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        public void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Releases from the broker every link of every group, then runs the base cleanup. A group
        /// with unreadable or non-collection ItemLinks returns early, which also skips the base
        /// call. Exceptions are traced and not rethrown, so they never reach the code that raised
        /// the event.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                bool hasGroups = Utilities.GetProperty(sender, null, "Groups", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                if (!(hasGroups && instance != null))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnHandleDestroyed", "'Groups'");
                }
                else
                {
                    if (!(instance is ICollection groups))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnHandleDestroyed", "Conversion of Groups as ICollection failed");
                    }
                    else
                    {
                        foreach (object group in groups)
                        {
                            bool hasItemLinks = Utilities.GetProperty(group, null, "ItemLinks", out object itemLinks, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                            if (!(hasItemLinks && itemLinks != null))
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnHandleDestroyed", "'ItemLinks'");
                                return;
                            }
                            if (!(itemLinks is ICollection links))
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnHandleDestroyed", "Conversion of ItemLinks as ICollection failed");
                                return;
                            }
                            foreach (object itemLink in links)
                            {
                                // Each link is released in two steps: first its control
                                // references, then the object itself.
                                Broker.DereferenceControlObjects(itemLink);
                                Broker.RemoveObject(itemLink);
                            }
                        }
                        base.OnHandleDestroyed(sender, e);
                    }
                }
            }
            catch (Exception e2)
            {
                ScoutInterop.TraceException(TraceSource.Framework, e2);
            }
        }

        /// <summary>
        /// The base subscription runs first. LinkClicked is found by name at run time because the
        /// control type is only known by name. The event's handler type must accept a call with
        /// OnLinkClicked's (object, EventArgs) parameters for the delegate to bind. A missing event
        /// is traced, and then no node click events are raised.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            if (o != null)
            {
                EventInfo linkClickedEvent = o.GetType().GetEvent("LinkClicked");
                if (linkClickedEvent == null)
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'LinkClicked', event will not fire");
                else
                {
                    // The cast to Action selects the method group, so its Target and Method can be
                    // rebound to the event's own handler type.
                    var onLinkClicked = (Action<object, EventArgs>)OnLinkClicked;
                    Delegate handler = Delegate.CreateDelegate(linkClickedEvent.EventHandlerType, onLinkClicked.Target, onLinkClicked.Method);
                    if (handler == null)
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                    else
                        linkClickedEvent.AddEventHandler(o, handler);
                }
            }
        }

        /// <summary>
        /// Builds a delegate from the same target and method as SubscribeToEvents. Delegate
        /// equality compares these two, so the new delegate removes the handler added earlier. A
        /// missing event is skipped silently.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o != null)
            {
                EventInfo linkClickedEvent = o.GetType().GetEvent("LinkClicked");
                if (linkClickedEvent != null)
                {
                    var onLinkClicked = (Action<object, EventArgs>)OnLinkClicked;
                    Delegate handler = Delegate.CreateDelegate(linkClickedEvent.EventHandlerType, onLinkClicked.Target, onLinkClicked.Method);
                    if (handler != null)
                        linkClickedEvent.RemoveEventHandler(o, handler);
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The event args' Link property gives the clicked link. NodeClicked is raised first, then
        /// NodeSelected, each with the control's broker id as source and the link's id as argument.
        /// A null sender or a null Link raises nothing, and exceptions are traced and not rethrown.
        /// </summary>
        public void OnLinkClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    bool hasLink = Utilities.GetProperty(e, null, "Link", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                    if (!hasLink)
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnLinkClicked", "'Link'");
                    else
                    {
                        if (instance != null)
                        {
                            ulong objectId = Broker.GetObjectId(instance);
                            TreeNodeId args = new TreeNodeId(objectId);
                            ThrowEvent(Broker.GetObjectId(sender), "NodeClicked", args);
                            ThrowEvent(Broker.GetObjectId(sender), "NodeSelected", args);
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                ScoutInterop.TraceException(TraceSource.Framework, e2);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Resolves the control from the broker by the uri's id. An unknown id is traced as an
        /// error and throws ArgumentNullException naming "o", so every caller stops before touching
        /// any property.
        /// </summary>
        private object VerifyNavBarControl(ObjectUri o, string methodName)
        {
            object objectFromId = Broker.GetObjectFromId(o.Id);
            if (objectFromId == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, NAV_BAR_CONTROL);
                throw new ArgumentNullException("o");
            }
            return objectFromId;
        }

        /// <summary>
        /// Resolves a link from the broker by the node id. An unknown id, including the root id 0
        /// if the broker maps nothing to it, is traced and throws ArgumentNullException naming
        /// "nodeId".
        /// </summary>
        private object VerifyNavBarItemLink(TreeNodeId nodeId, string methodName)
        {
            object objectFromId = Broker.GetObjectFromId(nodeId.Id);
            if (objectFromId == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, NAV_BAR_ITEM_LINK);
                throw new ArgumentNullException("nodeId");
            }
            return objectFromId;
        }

        #endregion
    }
}
