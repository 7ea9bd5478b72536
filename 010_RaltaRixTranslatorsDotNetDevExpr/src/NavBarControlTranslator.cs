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
    public class NavBarControlTranslator : BaseControlTranslator, IVirtualTreeView, IVirtualControl
    {
        private const string NAV_BAR_CONTROL = "DevExpress.XtraNavBar.NavBarControl";
        private const string NAV_BAR_ITEM_LINK = "DevExpress.XtraNavBar.NavBarItemLink";
        private const string LOG_MESSAGE = "DevExpress.NavBarControlTranslator.{0}: Failed to get {1}";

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

        public override bool Supports(object o)
        {
            bool flag;
            if (o.GetType().FullName == NAV_BAR_CONTROL)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "DevExpress.NavBarControlTranslator.Supports '{0}'", NAV_BAR_CONTROL);
                flag = true;
            }
            else
                flag = false;
            return flag;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            string result;
            if (Supports(o))
                result = "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces";
            else
                result = string.Empty;
            return result;
        }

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

        public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            bool result;
            object obj = VerifyNavBarItemLink(nodeId, "IsNodeExpanded");

            if (!(Utilities.GetProperty(obj, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeExpanded", "'Group'");
                result = false;
            }
            else
            {
                if (Utilities.GetProperty(instance, null, "Expanded", out object flag, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && flag != null)
                    result = (bool)flag;
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeExpanded", "'Expanded'");
                    result = false;
                }
            }
            return result;
        }

        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            bool result;
            object obj = VerifyNavBarControl(o, "IsNodeSelected");

            if (!(Utilities.GetProperty(obj, null, "SelectedLink", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "IsNodeSelected", "'SelectedLink'");
                result = false;
            }
            else
            {
                ulong objectId = (ulong)Broker.GetObjectId(instance);
                result = objectId == nodeId.Id;
            }
            return result;
        }

        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            TreeNodeId result;
            object obj = VerifyNavBarControl(o, "GetSelectedNode");

            if (!(Utilities.GetProperty(obj, null, "SelectedLink", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedNode", "'SelectedLink'");
                result = default(TreeNodeId);
            }
            else
            {
                ulong objectId = (ulong)Broker.GetObjectId(instance);
                result = new TreeNodeId(objectId);
            }
            return result;
        }

        public string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            string result;
            object obj = VerifyNavBarItemLink(nodeId, "GetNodeText");

            if (!(Utilities.GetProperty(obj, null, "ItemName", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetNodeText", "'ItemName'");
                result = string.Empty;
            }
            else
                result = (string)instance;
            return result;
        }

        public void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyNavBarItemLink(nodeId, "Collapse");
            if (Utilities.GetProperty(obj, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null)
            {
                if (!Utilities.SetProperty(instance, false, null, "Expanded"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Collapse", "'Expanded'");
            }
            else
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Collapse", "'Group'");
        }

        public void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyNavBarItemLink(nodeId, "EnsureVisible");

            if (!(Utilities.GetProperty(obj, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Group'");
            else
            {
                if (!Utilities.SetProperty(instance, true, null, "Expanded"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Expanded'");

                if (!Utilities.SetProperty(obj, true, null, "Visible"))
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "EnsureVisible", "'Visible'");
            }
        }

        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyNavBarItemLink(nodeId, "Expand");

            if (!(Utilities.GetProperty(obj, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Expand", "'Group'");
            else if (!Utilities.SetProperty(instance, true, null, "Expanded"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Expand", "'Expanded'");
        }

        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyNavBarItemLink(nodeId, "PerformClick");
            if (!Utilities.InvokeMethod(obj, null, "PerformClick", out object uri, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "PerformClick", "'PerformClick'");
        }

        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyNavBarControl(o, "Select");
            object obj2 = VerifyNavBarItemLink(nodeId, "Select");
            if (!(Utilities.GetProperty(obj2, null, "Group", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance != null))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'Group'");

            if (!Utilities.SetProperty(obj, instance, null, "ActiveGroup"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'ActiveGroup'");

            if (!Utilities.SetProperty(obj, obj2, null, "SelectedLink"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "Select", "'SelectedLink'");
        }

        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            List<TreeNodeId> list = new List<TreeNodeId>();
            if (nodeId.Id == 0UL)
            {
                object obj = VerifyNavBarControl(o, "GetChildren");
                bool property = Utilities.GetProperty(obj, null, "Groups", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);

                if (!(property && instance != null))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetChildren", "'Groups'");
                    List<TreeNodeId> result = list;
                    return result.ToArray();
                }

                if (!(instance is ICollection collection))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetChildren", "Conversion as ICollection failed");
                    List<TreeNodeId> result = list;
                    return result.ToArray();
                }

                foreach (var obj2 in collection)
                {
                    if (!(Utilities.GetProperty(obj2, null, "ItemLinks", out object instance2, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) && instance2 != null))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetChildren", "'ItemLinks'");
                        List<TreeNodeId> result = list;
                        return result.ToArray();
                    }

                    if (!(instance2 is ICollection collection2))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetChildren", "Conversion as ICollection failed");
                        List<TreeNodeId> result = list;
                        return result.ToArray();
                    }

                    foreach (object obj3 in collection2)
                    {
                        ulong objectId = (ulong)Broker.GetObjectId(obj3);
                        TreeNodeId item = new TreeNodeId(objectId);
                        list.Add(item);
                    }
                }
            }
            List<TreeNodeId> result2 = list;
            return result2.ToArray();
        }

        // A nav bar item link is clicked as a whole: where on the link does not matter.
        public void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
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

        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                object obj = sender;
                bool property = Utilities.GetProperty(obj, null, "Groups", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                if (!(property && instance != null))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnHandleDestroyed", "'Groups'");
                }
                else
                {
                    if (!(instance is ICollection collection))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnHandleDestroyed", "Conversion of Groups as ICollection failed");
                    }
                    else
                    {
                        foreach (object obj2 in collection)
                        {
                            bool property2 = Utilities.GetProperty(obj2, null, "ItemLinks", out object instance2, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                            if (!(property2 && instance2 != null))
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnHandleDestroyed", "'ItemLinks'");
                                return;
                            }
                            if (!(instance2 is ICollection collection2))
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "OnHandleDestroyed", "Conversion of ItemLinks as ICollection failed");
                                return;
                            }
                            foreach (object obj3 in collection2)
                            {
                                Broker.DereferenceControlObjects(obj3);
                                Broker.RemoveObject(obj3);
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

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            if (o != null)
            {
                EventInfo @event = o.GetType().GetEvent("LinkClicked");
                if (@event == null)
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'LinkClicked', event will not fire");
                else
                {
                    var @delegate = (Action<object, EventArgs>)OnLinkClicked;
                    Delegate @delegate2 = Delegate.CreateDelegate(@event.EventHandlerType, @delegate.Target, @delegate.Method);
                    if (@delegate2 == null)
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                    else
                        @event.AddEventHandler(o, @delegate2);
                }
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o != null)
            {
                EventInfo @event = o.GetType().GetEvent("LinkClicked");
                if (@event != null)
                {
                    var @delegate = (Action<object, EventArgs>)OnLinkClicked;
                    Delegate @delegate2 = Delegate.CreateDelegate(@event.EventHandlerType, @delegate.Target, @delegate.Method);
                    if (@delegate2 != null)
                        @event.RemoveEventHandler(o, @delegate2);
                }
            }
        }

        #endregion

        #region Event Handlers

        public void OnLinkClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    bool property = Utilities.GetProperty(e, null, "Link", out object instance, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);
                    if (!property)
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnLinkClicked", "'Link'");
                    else
                    {
                        if (instance != null)
                        {
                            ulong objectId = (ulong)Broker.GetObjectId(instance);
                            TreeNodeId args = new TreeNodeId(objectId);
                            ThrowEvent((ulong)Broker.GetObjectId(sender), "NodeClicked", args);
                            ThrowEvent((ulong)Broker.GetObjectId(sender), "NodeSelected", args);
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
